/*
 * Builds a portrait-locked page where the user picks an IDU, ODU or combined update, then opens
 * the update page with that choice. Static flags set elsewhere decide which checkboxes and version
 * labels InitView reveals each time the page appears. The three checkbox handlers act like a radio
 * group: checking one unchecks the others, stores the choice in the update field, and shows the
 * warning and Continue button, while unchecking the last checked box hides them again. Continue,
 * the menu tap and the back button share the ButtonClicked flag, which blocks repeat taps until a
 * one-second timer clears it.
 */
using System;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Syncfusion.XForms.Buttons;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravUpdateConfigurePage : TravUpdateBasePage
    {
        /// <summary>
        /// These static flags and version strings are read only when InitView builds the controls,
        /// so they must be set before this page appears for the right options and text to show.
        /// </summary>
        public static bool updateAll = false;
        public static bool IDUAvailable = false;
        public static bool ODUAvailable = false;
        /// <summary>
        /// Target versions shown after the arrow in the Update All labels and, for the IDU, in the
        /// IDU-only label.
        /// </summary>
        public static string jobIDUVersion = "";
        public static string jobODUVersion = "";
        public static string iduODUVersion = "";

        /// <summary>
        /// A new instance is assigned on each appearance because InitView rebuilds every control.
        /// </summary>
        public StackLayout infoStack;

        public SizableFontLabel chooseUpdateLabel;

        public SfCheckBox allCheckBox;
        public SfCheckBox iduCheckBox;
        public SfCheckBox oduCheckBox;

        public SizableFontLabel warningLabel;

        public Button ContinueButton;

        /// <summary>
        /// Guard shared by the Continue, menu and back handlers so a second tap within about one
        /// second of the first does nothing.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Set by the checkbox handlers; true while at least one of the three boxes is checked.
        /// </summary>
        public bool optionSelected = false;

        public TravUpdateConfigurePage()
        {
            InitializeComponent();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
        }

        //When page appears
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so controls, labels and handler subscriptions are
            // recreated, and all boxes start unchecked again after returning from the update page.
            InitView();
            // Disconnect observation is reset here and stopped in OnDisappearing, so it stays
            // active only while this page is on screen.
            IgnoreDisconnects();
            ObserveDisconnects();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IgnoreDisconnects();
        }

        void InitView()
        {
            chooseUpdateLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5, 10, 0),
                FontSize = App.fontSize,
                Text = "Please select one of the options below to update"
            };

            allCheckBox = new SfCheckBox
            {
                Text = "Update All",
                IsChecked = false,
                IsVisible = false,
                FontSize = App.fontSize - 1,
                CheckedColor = DalvotraColors.DalvotraBlue(),
                Margin = new Thickness(15, 5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Label text is fixed when built, combining the current version from
            // TravUpdateCheckPage with the job version, e.g. "IDU: <current> -> <job>".
            Label iduAllVersionLabel = new Label
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5, 10, 0),
                FontSize = App.fontSize - 3,
                Text = "IDU: " + TravUpdateCheckPage.IDUVer + " -> " + jobIDUVersion
            };

            Label oduAllVersionLabel = new Label
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5, 10, 0),
                FontSize = App.fontSize - 3,
                Text = "ODU: " + TravUpdateCheckPage.ODUVer + " -> " + jobODUVersion
            };

            iduCheckBox = new SfCheckBox
            {
                Text = "Update IDU Only",
                IsChecked = false,
                IsVisible = false,
                FontSize = App.fontSize - 1,
                CheckedColor = DalvotraColors.DalvotraBlue(),
                Margin = new Thickness(15, 5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            Label iduVersionLabel = new Label
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5, 10, 0),
                FontSize = App.fontSize - 3,
                Text = "IDU: " + TravUpdateCheckPage.IDUVer + " -> " + jobIDUVersion
            };

            oduCheckBox = new SfCheckBox
            {
                Text = "Update ODU Only",
                IsChecked = false,
                IsVisible = false,
                FontSize = App.fontSize - 1,
                CheckedColor = DalvotraColors.DalvotraBlue(),
                Margin = new Thickness(15, 5),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Unlike the ODU line under Update All, the target here comes from
            // TravAboutPage.ODUBinaryVersion rather than jobODUVersion.
            Label oduVersionLabel = new Label
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5, 10, 0),
                FontSize = App.fontSize - 3,
                Text = "ODU: " + TravUpdateCheckPage.ODUVer + " -> " + TravAboutPage.ODUBinaryVersion
            };

            // Hidden until a checkbox is checked; shown and hidden together with ContinueButton by
            // the handlers.
            warningLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 5, 10, 0),
                FontSize = App.fontSize - 2,
                IsVisible = false,
                Text = "This update will take about 5 minutes. Make sure the unit is not disconnected from power during this process."
            };

            ContinueButton = new Button
            {
                Text = "Continue",
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                IsVisible = false,
                Margin = new Thickness(10, 5, 10, 2)
            };

            infoStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
			};

            // The order of adding sets the on-screen order: prompt, each checkbox followed by its
            // version label or labels, then the warning and Continue at the bottom.
            infoStack.Children.Add(chooseUpdateLabel);
            infoStack.Children.Add(allCheckBox);
            infoStack.Children.Add(iduAllVersionLabel);
            infoStack.Children.Add(oduAllVersionLabel);
            infoStack.Children.Add(iduCheckBox);
            infoStack.Children.Add(iduVersionLabel);
            infoStack.Children.Add(oduCheckBox);
            infoStack.Children.Add(oduVersionLabel);
            infoStack.Children.Add(warningLabel);
            infoStack.Children.Add(ContinueButton);

            ScrollView scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                Content = infoStack
            };

            ContentView contentView = new ContentView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Content = scrollView
            };

            AddPageContent(contentView);
            statusBar.UpdateStatusProgress(1);
            // Handlers attach to the freshly built controls, so each control has a single
            // subscription even though InitView runs again on later appearances.
            iduCheckBox.StateChanged += IduCheckBox_StateChanged;
            oduCheckBox.StateChanged += OduCheckBox_StateChanged;
            allCheckBox.StateChanged += AllCheckBox_StateChanged;
            ContinueButton.Clicked += ContinueButton_Clicked;

            // Every option starts hidden; if none of the three flags is true, only the prompt is
            // visible and Continue can never be shown.
            if (IDUAvailable)
            {
                iduCheckBox.IsVisible = true;
                iduVersionLabel.IsVisible = true;
            }

            if (ODUAvailable)
            {
                oduCheckBox.IsVisible = true;
                oduVersionLabel.IsVisible = true;
            }

            if (updateAll)
            {
                allCheckBox.IsVisible = true;
                iduAllVersionLabel.IsVisible = true;
                oduAllVersionLabel.IsVisible = true;
            }
        }

		/// <summary>
		/// Timer callback that clears the tap guard; returning false tells Device.StartTimer not to
		/// repeat, so it fires once.
		/// </summary>
		bool ClickButtonAgain()
		{
			ButtonClicked = false;
			return false;
		}

        /// <summary>
        /// The choice passed to TravUpdatePage, written only by the checkbox handlers.
        /// </summary>
        public enum Update
        {
            IDU, ODU, ALL
        }
        /// <summary>
        /// Defaults to IDU, the first enum member, until a checkbox handler assigns it.
        /// </summary>
        public Update update;

        async void ContinueButton_Clicked(object sender, EventArgs e)
        {
            // Ignores taps while a previous navigation from this page is still within its
            // one-second lockout.
            if (ButtonClicked == false)
            {
                ButtonClicked = true;
                // update screen is shown
                await Navigation.PushAsync(new TravUpdatePage(update));

                // Started only after PushAsync completes, so the guard clears about one second
                // after the update page has been pushed.
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Example: with IDU checked, checking Update All sets IDU to false, which raises
        /// IduCheckBox_StateChanged; that handler's unchecked branch leaves the warning and button
        /// visible unless every box reads unchecked.
        /// </summary>
        void AllCheckBox_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            if (e.IsChecked.Value == true)
            {
                optionSelected = true;

                if (iduCheckBox.IsChecked.Value == true)
                    iduCheckBox.IsChecked = false;

                if (oduCheckBox.IsChecked.Value == true)
                    oduCheckBox.IsChecked = false;

                // Assigned after the other boxes are cleared; their handlers write update only
                // when a box becomes checked, so clearing them cannot overwrite this value.
                update = Update.ALL;
                warningLabel.IsVisible = true;
                ContinueButton.IsVisible = true;
            }
            else
            {
                // Hides the warning and Continue only when no box remains checked, so switching
                // from one option to another never hides them.
                if (iduCheckBox.IsChecked.Value == false && oduCheckBox.IsChecked.Value == false)
                {
                    optionSelected = false;
                    warningLabel.IsVisible = false;
                    ContinueButton.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Same radio-group logic as the Update All handler, with ODU as the selected option.
        /// </summary>
        void OduCheckBox_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            if (e.IsChecked.Value == true)
            {
                optionSelected = true;

                if (iduCheckBox.IsChecked.Value == true)
                    iduCheckBox.IsChecked = false;

                if (allCheckBox.IsChecked.Value == true)
                    allCheckBox.IsChecked = false;

                update = Update.ODU;
                warningLabel.IsVisible = true;
                ContinueButton.IsVisible = true;
            }
            else
            {
                // When ODU is cleared because another box was checked, one of these reads true, so
                // the button stays shown.
                if (iduCheckBox.IsChecked.Value == false && allCheckBox.IsChecked.Value == false)
                {
                    optionSelected = false;
                    warningLabel.IsVisible = false;
                    ContinueButton.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Same radio-group logic as the other two handlers, with IDU as the selected option.
        /// </summary>
        void IduCheckBox_StateChanged(object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            if (e.IsChecked.Value == true)
            {
                optionSelected = true;

                if (oduCheckBox.IsChecked.Value == true)
                    oduCheckBox.IsChecked = false;
                
                if (allCheckBox.IsChecked.Value == true)
                    allCheckBox.IsChecked = false;
                
                update = Update.IDU;
                warningLabel.IsVisible = true;
                ContinueButton.IsVisible = true;
            }
            else
            {
                // Reached when IDU is cleared directly by the user or by another handler; only the
                // first case can leave every box unchecked.
                if (oduCheckBox.IsChecked.Value == false && allCheckBox.IsChecked.Value == false)
                {
                    optionSelected = false;
                    warningLabel.IsVisible = false;
                    ContinueButton.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Navigates back under the same one-second guard as Continue.
        /// </summary>
        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (ButtonClicked == false)
            {
                ButtonClicked = true;
                // PopAsync is not awaited, so the timer below starts right away rather than after
                // the pop finishes.
                Navigation.PopAsync();

                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Back presses go through the same guarded PopAsync as the menu tap.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (ButtonClicked == false)
            {
                ButtonClicked = true;
                Navigation.PopAsync();

                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }

            // Returning true always consumes the system back action, so a second press within the
            // lockout is swallowed and nothing pops.
            return true;
        }
    }
}
