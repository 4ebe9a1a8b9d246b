/*
 * Builds a settings screen in code that shows and toggles a distribution-amplifier boost option
 * through BoostViewModel. The constructor fills a header grid and a settings grid, and keeps the
 * settings grid hidden. One second later it asks the view model for status, then polls the view
 * model's boostEnabled string once a second until it leaves "N/A", closes any open popup, and
 * shows the grid with the switch set to match. While the page is visible, a disconnect handler
 * registered with the device manager shows a popup and navigates to GridPage. A ButtonClicked flag
 * stops the back gesture and the hardware back button from popping the page twice.
 */
using System;
using Dalvotra.ViewModels;
using Dalvotra.Utility;
using System.Diagnostics;
using System.Threading.Tasks;
using Dalvotra.CustomViews.PopupPageViews;
using Rg.Plugins.Popup.Services;
using Dalvotra.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SWSettingsPage : ContentPage
    {
        public string imagePath { get; set; }
        /// <summary>
        /// Set to true before the first pop and never reset here, so every later back tap or press
        /// is ignored.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public bool boostEnabled { get; set; }
        private BoostViewModel viewModel;
        public SWSettingsPage ()
		{

            InitializeComponent ();

            // Prefix for embedded resource names; for example, "Dalvotra.images." +
            // "WLogoWhite.png" gives the full resource name.
            imagePath = "Dalvotra.images.";

            viewModel = new BoostViewModel();

            this.BackgroundImageSource = "Background960x1440.png";

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

            // Star widths are proportions of the grid width: 0.15/0.60/0.25 gives 15%, 60% and
            // 25%.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.60, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

            grid.BackgroundColor = Color.FromHex("#6D6E71");

            // Worked example: if ScreenWidth / PixelDensity is 400, then 400 * 0.125 / 3 * 0.8 ≈
            // 13.33, which is the base size for the amplifier labels.
            double textSize = (App.ScreenWidth / App.PixelDensity) * 0.125 / 3 * 0.8;

            ButtonClicked = false;

            Image misc = new Image
            {
                Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 5, 5),
                Opacity = 1
            };

            Frame backbuttonframe = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false
            };

            Image backbutton = new Image
            {
                Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 5, 5, 5),
                Opacity = 1
            };


            // One recognizer is shared by the image and the frame behind it, so a tap on either
            // runs the same handler.
            var backTapGestureRecognizer = new TapGestureRecognizer();
            backTapGestureRecognizer.Tapped += async (sender, e) => {
                // Repeated taps before navigation finishes would otherwise call PopAsync more than
                // once.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    await Navigation.PopAsync();
                }
            };
            backbutton.GestureRecognizers.Add(backTapGestureRecognizer);
            backbuttonframe.GestureRecognizers.Add(backTapGestureRecognizer);

            Label titleDestop = new Label { Text = "Settings", TextColor = Color.White, FontSize = App.fontSize + 5 };
            titleDestop.VerticalOptions = LayoutOptions.Center;
            titleDestop.Margin = new Thickness(25, 0, 0, 0);

            grid.Children.Add(misc, 2, 0);
            grid.Children.Add(backbuttonframe, 0, 0);
            grid.Children.Add(backbutton, 0, 0);

            // Stays hidden until handleResponse has a boost status to show.
            layout.IsVisible = false;

            Label l5 = new Label { Text = "Settings", FontAttributes=FontAttributes.Bold, FontSize = App.fontSize + 5, TextColor = Color.FromHex("#565656") };
            l5.HorizontalOptions = LayoutOptions.Center;
            l5.VerticalOptions = LayoutOptions.Center;

            Image l6 = new Image
            {
                Source = ImageSource.FromResource(imagePath + "Settings.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // The blue grid sits in row 4, which is 5 units high, and spans four columns, so it
            // appears as a thin bar.
            Grid ml = new Grid { BackgroundColor = DalvotraColors.DalvotraBlue() };
            ml.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Label l8 = new Label { Text = "Distribution Amplifier", TextColor = DalvotraColors.DalvotraBlue(), FontSize = textSize + 2 };
            l8.HorizontalOptions = LayoutOptions.Start;
            l8.VerticalOptions = LayoutOptions.Center;
           
            Label DisAmpValLabel = new Label { Text = "Enabled", TextColor = Color.FromHex("#565656"), FontSize = textSize };
            DisAmpValLabel.HorizontalOptions = LayoutOptions.Start;
            DisAmpValLabel.VerticalOptions = LayoutOptions.Center;

            Label dampDesc = new Label { Text = "Onboard switchable (distribution) amplifier – may be helpful with long cable runs and/or multiple TVs.", TextColor = Color.FromHex("#565656"), FontSize = textSize - 2,FontAttributes=FontAttributes.Italic }; 
            dampDesc.HorizontalOptions = LayoutOptions.Start;
            dampDesc.VerticalOptions = LayoutOptions.Center;

            // The switch starts on. The Toggled handler below also runs when handleResponse sets
            // IsToggled in code and the value changes, so a status other than "true" leads to a
            // disableBoost call.
            Xamarin.Forms.Switch enableAmp = new Xamarin.Forms.Switch { BackgroundColor = Color.Transparent, IsToggled = true, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsVisible = true };
            enableAmp.Toggled += delegate (object sender, ToggledEventArgs e) {
                if (e.Value)
                {
                    DisAmpValLabel.Text = "Enabled";
                    viewModel.enableBoost();
                }
            else
                {
                    DisAmpValLabel.Text = "Disabled";
                    viewModel.disableBoost();
                }
            };


            // The callback returns false, so the timer fires only once, one second after
            // construction.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                viewModel.GoGetStatus();
                handleResponse();
                return false;
            });

            // A local async void function that reads the switch and label captured from the
            // constructor. Exceptions thrown inside it cannot be awaited by any caller.
            async void handleResponse()
            {
                string boostStatusValue = viewModel.boostEnabled;
                // The loop waits one second between reads for as long as the view model still
                // reports "N/A".
                while (boostStatusValue.Equals("N/A"))
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    boostStatusValue = viewModel.boostEnabled;
                }
                
                // Any exception from the pop is discarded, so the status below is still applied.
                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                catch
                {

                }

                // The match ignores case, so "True" counts as enabled. Any other value, such as
                // "false", shows Disabled.
                if (boostStatusValue.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    layout.IsVisible = true;
                    enableAmp.IsToggled = true;
                    DisAmpValLabel.Text = "Enabled";
                }
                else
                {
                    layout.IsVisible = true;
                    enableAmp.IsToggled = false;
                    DisAmpValLabel.Text = "Disabled";
                }
            }

            // The six star columns 0.1, 0.1, 0.1, 0.4, 0.2 and 0.1 add up to 1.0, so column 3 gets
            // 40% of the width and column 4, which holds the switch, gets 20%.
            this.layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            this.layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) }); 
            this.layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            this.layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
            this.layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            this.layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
            
            //row 0
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });

            //row 1
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            //row 2
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });

            //row 3
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });

            //row 4
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });

            //row 5
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });

            //row 6
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

            //row 7
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

            //row 8
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });

            //row 9
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            //row 10
            this.layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            // Children.Add takes the column and then the row: the title goes in column 0, row 1,
            // and spans all six columns so it is centred on the full width.
            this.layout.Children.Add(l5, 0, 1);
            this.layout.Children.Add(l6, 0, 2);
            this.layout.Children.Add(ml, 1, 4);

            Grid.SetColumnSpan(l5, 6);
            Grid.SetColumnSpan(l6, 6);
            Grid.SetColumnSpan(ml, 4);

            // The heading spans columns 1–3 in row 7, and the switch sits beside it in column 4.
            // The status label and the description are indented to start at column 2.
            this.layout.Children.Add(l8, 1, 7);
            this.layout.Children.Add(enableAmp, 4, 7);
            this.layout.Children.Add(DisAmpValLabel, 2, 8);
            this.layout.Children.Add(dampDesc, 2, 9);

            Grid.SetColumnSpan(l8, 3);
            Grid.SetColumnSpan(DisAmpValLabel, 2);
            Grid.SetColumnSpan(dampDesc, 4);

                       
        }

		protected override void OnAppearing()
		{
			// Removing the handler before adding it again means two appearances in a row leave
			// only one subscription.
			base.OnAppearing();

			// unsubscribe if there was an existing subscription already
			IgnoreDisconnects();

			// observe disconnect events
			ObserveDisconnects();
		}

		protected override void OnDisappearing()
		{
			// Without this, disconnects would still trigger navigation after the user has left the
			// page.
			base.OnDisappearing();

			// unsubscribe when page disappears
			IgnoreDisconnects();
		}

		public void IgnoreDisconnects()
		{
			App.deviceManager.RemoveDisconnect();
		}

		/// <summary>
		/// Returns true straight away. The popup and navigation are only queued on the main thread,
		/// so they run after this method returns.
		/// </summary>
		public bool DisconnectedFromDevice()
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				Console.WriteLine("WGStandardPage: Show Popup WGStandardPage");
				var taskInProgressPopup = new GenericTaskInProgressPopup("Device Disconnected");
				// The popup stays up for two seconds before the page navigates away.
				await PopupNavigation.Instance.PushAsync(taskInProgressPopup, true);
				await Task.Delay(TimeSpan.FromSeconds(2));
				BluetoothRegistration.CanNavigateToStartUp = false;
				// Pushes a new GridPage and rebuilds the master menu from the static connection
				// info GridPage.currentConnectInformation.
				await Navigation.PushAsync(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false));
				App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);

				try
				{
					// Closes the "Device Disconnected" popup; any exception from the pop is
					// ignored.
					await PopupNavigation.Instance.PopAllAsync();
				}
				catch
				{

				}
			});
			return true;
		}


		//Observe Disconnects
		public void ObserveDisconnects()
		{
			App.deviceManager.SetupForDisconnect(DisconnectedFromDevice);
		}

		

        /// <summary>
        /// Returning true marks the back press as handled, so the only navigation is the single
        /// guarded PopAsync. That call is not awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
            }
            return true;
        }
    }
}
