/*
 * Home menu drawn as a grid of image buttons under a header. The menu tap and the hardware back
 * button both return to GridPage. The grid is rebuilt on each appearance, with row heights taken
 * from the page width, so InitView waits until layout gives a positive width. Button presses, menu
 * taps and back presses share the ButtonClicked flag, so only one navigation starts.
 * ButtonPressAsync clears the flag one second after pushing its page, while the other two paths
 * leave it set because they replace this page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalvotra.CustomViews.HeaderViews;
using Dalvotra.ViewModels;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Views;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;

namespace Dalvotra.SmartWaveViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SWHomePage : WGStandardPage
    {
        SPHomePageViewModel viewModel;

        /// <summary>
        /// Each image's position in this array becomes its button's ClassId and picks the page in
        /// ButtonPressAsync's switch.
        /// </summary>
        public static readonly string[] buttonImageStrings = { "InstallAntennaButton.png", "AboutButton.png", "UpdateButton.png", "SupportButton.png", "SettingsButton.png" };

        SWHomePageHeaderView header;

        bool setupComplete;

        double lastWidth, lastHeight;

        /// <summary>
        /// Blocks double taps. It is set by the first accepted press and cleared only by
        /// ClickButtonAgain.
        /// </summary>
        private bool ButtonClicked { get; set; }

        public SWHomePage() : base(true, QuickPointBasePage._displayName, false, "SLMPro")
        {
            InitializeComponent();

            // Hides the title while the shared display name still holds the literal "Display
            // Name".
            if(QuickPointBasePage._displayName.Equals("Display Name"))
            {
                titleLabel.IsVisible = false;
            }

            QuickPointBasePage.canDisplayBoardIssue = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IgnoreDisconnects();
        }

        protected override void OnAppearing ()
        {
            // Row heights are fixed from the width when the grid is built, so the page is held in
            // portrait.
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            base.OnAppearing();

            // Paired with IgnoreDisconnects in OnDisappearing.
            ObserveDisconnects();

            InitView();
        }

		public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;

                UpdateMenuMessage message = new UpdateMenuMessage { message = "update" };
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<UpdateMenuMessage>(message, "UpdateMenuMessage"));
                // Inserts the new GridPage beneath this page and then pops this page, so the user
                // lands on GridPage with no back entry to the home page.
                Navigation.InsertPageBefore(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false), this);
                Navigation.PopAsync();

                // Rebuilds the side menu for the same connection as the GridPage now shown.
                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);
            }
        }

        void InitView ()
        {
            double width = this.Width;
            if (width <= 0)
            {
                // Starts as null so the lambda can refer to itself and unsubscribe. It stays
                // attached through size changes that still report a width of 0 or less.
                EventHandler handler = null;
                handler = (s, e) =>
                {
                    if (this.Width > 0)
                    {
                        SizeChanged -= handler;
                        InitView();
                    }
                };
                SizeChanged += handler;
                return;
            }
            List<Xamarin.Forms.ImageButton> selectImageButtons = new List<Xamarin.Forms.ImageButton>();

            for (int i = 0; i < buttonImageStrings.Length; i++)
            {
                var button = new Xamarin.Forms.ImageButton()
                {
                    Source = ImageSource.FromResource("Dalvotra.images." + buttonImageStrings[i]),
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                };

                // The index is stored as text and parsed back in ButtonPressAsync.
                button.ClassId = String.Format("{0}", i);

                button.Clicked += (sender, e) =>
                {
                    // The returned task is not awaited; ButtonPressAsync does its own guarding.
                    ButtonPressAsync((Xamarin.Forms.ImageButton)sender);
                };

                selectImageButtons.Add(button);
            }

			Grid frameGrid = new Grid();
			frameGrid.Padding = new Thickness (20, 20, 20, 20);
            // Row heights follow the page width, read once layout has assigned a positive width;
            // a width of 0 or -1 before layout would give zero or negative heights.
            frameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(width*0.5, GridUnitType.Absolute) });
            frameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(width*0.1, GridUnitType.Absolute) });
            frameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(width*0.3, GridUnitType.Absolute) });
            frameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(width*0.3, GridUnitType.Absolute) });
            frameGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(width*0.3, GridUnitType.Absolute) });
            frameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            frameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            frameGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            frameGrid.ColumnSpacing = 15;

			BoxView line = new BoxView ();
			line.HeightRequest = 3;
			line.BackgroundColor = Color.White;
			line.HorizontalOptions = LayoutOptions.FillAndExpand;
			line.VerticalOptions = LayoutOptions.Center;

			frameGrid.Children.Add (line, 0, 1);
			Grid.SetColumnSpan (line, 3);

            header = new SWHomePageHeaderView();
            header.HorizontalOptions = LayoutOptions.FillAndExpand;
            header.VerticalOptions = LayoutOptions.FillAndExpand;
            frameGrid.Children.Add(header, 0, 0);
            Grid.SetColumnSpan(header, 3);

			frameGrid.Children.Add (selectImageButtons [0], 0, 2);
			frameGrid.Children.Add (selectImageButtons [1], 1, 2);
            frameGrid.Children.Add(selectImageButtons[3], 2, 2);

            if (QuickPointBasePage.hasBoostFunction)
            {
                // The settings button is placed only when the device reports a boost function.
                frameGrid.Children.Add(selectImageButtons[4], 0, 3);
            }

			// Replacing the content discards the grid built on any earlier appearance.
			myScrollView.Content = frameGrid;
        }

        public async Task ButtonPressAsync(Xamarin.Forms.ImageButton button)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;

                UIHelper.ButtonClick(button);

                Console.WriteLine("Button Pressed with Index: " + button.ClassId);

                // Fallback value; every ClassId from 0 to 4 set in InitView replaces it.
                Page p = new Page();
                switch (int.Parse(button.ClassId))
                {
                    case 0:
                        p = new QuickPointStartPage();
                        break;
                    case 1:
                        p = new SWAboutPage();
                        break;
                    case 2:
                        p = new SWSoftwareUpdatePage();
                        break;
                    case 3:
                        p = new Support(false, true, new ConnectInformation(), false);
                        break;
                    case 4:
                    
                        //Display a loading screen 
                        PopupPage popup = new PopupPage(false);
                        // The loading popup is pushed before SWSettingsPage is constructed, so it
                        // shows while that page is being built.
                        popup.setLabelText("Loading...", true);

                        await PopupNavigation.Instance.PushAsync(popup);

                        p = new SWSettingsPage();
                        break;
                }
                await Navigation.PushAsync(p);
                // ClickButtonAgain returns false, which makes this a one-shot timer that
                // re-enables the buttons one second after the push completes.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Both branches return true, so the platform's default back handling never runs. The first
        /// press goes to GridPage the same way as MenuTap_TappedAsync, and any later press is
        /// ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;

                UpdateMenuMessage message = new UpdateMenuMessage { message = "update" };
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<UpdateMenuMessage>(message, "UpdateMenuMessage"));
                Navigation.InsertPageBefore(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false), this);
                Navigation.PopAsync();

                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);

                return true;
            }
            else
            {
                return true;
            }
        }

        private bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }
    }
}
