/*
 * Builds the second step of the guided setup flow, where the user sees whether GPS or an entered
 * address will locate the installation and can switch between the two. Every appearance rebuilds
 * the whole view in InitView and picks the label and button text from titanTVMethod, where
 * "USEGPS" selects the GPS wording. A MessagingCenter subscription repeats that choice whenever an
 * UpdateQuickPointSetupPage message arrives. A shared ButtonClicked flag stops repeated taps from
 * stacking navigation or popups, and a one-shot timer clears it after the address and next
 * actions.
 */
using System;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.QuickPoint;
using Dalvotra.CustomViews.Visualization;
using Dalvotra.Models.Audio;
using Dalvotra.SmartWaveViews.CompanionViews;
using Dalvotra.Utility;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Rg.Plugins.Popup.Services;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.ViewModels;
using Dalvotra.Models.Dalvotra.Device.SmartWave;

namespace Dalvotra.SmartWaveViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickPointSetupPage : QuickPointBasePage
    {
        #region -- Public Properties --

        #endregion

        #region -- Private Properties --

        /// <summary>
        /// Blocks a second navigation or popup while one is in progress. Only
        /// AddressOptionButton_Clicked and NextButtonPressed schedule ClickButtonAgain to clear it;
        /// the back and menu paths leave it set, and OnAppearing does not clear it.
        /// </summary>
        private bool ButtonClicked
        {
            get;
            set;
        }

        #endregion

        #region -- Xamarin Forms Lifecycle Events --

        /// <summary>
        /// These are kept as fields rather than locals so that OnAppearing and the message handler
        /// can rewrite their text after InitView has built them.
        /// </summary>
        private SizableFontLabel instructionLabel = null;
        private SizableFontLabel locationInformationLabel = null;
        private DalvotraButton addressOptionButton = null;
        private SettingsViewModel settingsViewModel;

        /// <summary>
        /// The portrait lock is applied once, at construction, and canDisplayBoardIssue is turned
        /// off for this page.
        /// </summary>
        public QuickPointSetupPage() : base(StatusStyle.Normal, QuickPointBottomControlView.BottomControlStyle.NavNoMapListButton)
        {
            InitializeComponent();
            canDisplayBoardIssue = false;
            this.ButtonClicked = false;
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with IgnoreDisconnects in OnDisappearing, so disconnect observation is active
            // only while the page is shown.
            this.ObserveDisconnects();
            // InitView runs on every appearance, so the content and the message subscription are
            // built again each time the page returns to the top.
            this.InitView();

            // "USEGPS" selects the GPS wording, and any other value is inserted into the sentence
            // as the address, so "12 Elm St" yields "Your entered address (12 Elm St) will be used
            // during installation."
            if (titanTVMethod.Equals("USEGPS"))
            {
                locationInformationLabel.Text = "Your GPS location will be used during installation.";
                addressOptionButton.Text = "Enter Address Instead";
            }
            else
            {
                locationInformationLabel.Text = "Your entered address (" + titanTVMethod + ") will be used during installation.";
                addressOptionButton.Text = "Use GPS Instead";
            }
            bottomControlStack.changeNextButton();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.IgnoreDisconnects();
        }

        #endregion

        #region -- Private Helper Methods --

        private void InitView()
        {
            instructionLabel = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 0, 20, 0),
                MaxLines = 3,
                Text = "In order to provide you with the most accurate information and best user experience, please answer a few questions about your installation."
            };

            locationInformationLabel = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 0, 20, 0),
                MaxLines = 3,
                Text = "Your GPS location will be used during installation."
            };

            var enterAddressStackLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 0, 10, 0)
            };

            addressOptionButton = new DalvotraButton()
            {
                Text = "Enter Address Instead",
                Margin = new Thickness(15, 0, 15, 0)
            };

            if (titanTVMethod.Equals("USEGPS"))
            {
                locationInformationLabel.Text = "Your GPS location will be used during installation.";
                addressOptionButton.Text = "Enter Address Instead";

            }
            else
            {
                locationInformationLabel.Text = "Your entered address (" + titanTVMethod + ") will be used during installation.";
                addressOptionButton.Text = "Use GPS Instead";
            }

            // The handler reads the fields when it runs, so it updates the labels from the most
            // recent InitView, not the ones that existed when it subscribed.
            MessagingCenter.Subscribe<UpdateQuickPointSetupPage>(this, "UpdateQuickPointSetupPage", (message) =>
            {
                if (titanTVMethod.Equals("USEGPS"))
                {
                    locationInformationLabel.Text = "Your GPS location will be used during installation.";
                    addressOptionButton.Text = "Enter Address Instead";

                }
                else
                {
                    locationInformationLabel.Text = "Your entered address (" + titanTVMethod + ") will be used during installation.";
                    addressOptionButton.Text = "Use GPS Instead";
                }
            });

            addressOptionButton.Clicked += AddressOptionButton_Clicked;


            enterAddressStackLayout.Children.Add(locationInformationLabel);
            enterAddressStackLayout.Children.Add(addressOptionButton);

            var contentLayout = new ContentView()
            {
                Padding = 0,
                Margin = 0,
                BackgroundColor = Color.White,
            };

            var contentLayoutGrid = new Grid()
            {
                Margin = new Thickness(0, 0, 0, 0)
            };
            // The rows split the height 30/70, so on a 600-point grid the instruction gets 180
            // points and the location stack gets 420.
            contentLayoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });
            contentLayoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) });
            contentLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Marks this page as step 1 on the status bar; the start page uses step 0.
            this.quickPointStatusBar.UpdateStatusProgress(1);
            contentLayoutGrid.Children.Add(instructionLabel, 0, 0);
            contentLayoutGrid.Children.Add(enterAddressStackLayout, 0, 1);

            contentLayout.Content = contentLayoutGrid;

            this.AddPageContent(contentLayout);
        }

        private void AddressOptionButton_Clicked(object sender, EventArgs e)
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;

                // Requests a height equal to the page's current width, which gives the location
                // view a square area inside the popup.
                SmartWaveLocationSettingsView locationView = new SmartWaveLocationSettingsView(false)
                {
                    HeightRequest = Width,
                    VerticalOptions = LayoutOptions.Center
                };

                // The timer clears the guard one second later, whether or not the popup has
                // closed. ClickButtonAgain returns false, so the timer fires only once.
                Device.StartTimer(TimeSpan.FromSeconds(1), this.ClickButtonAgain);

                // The popup push runs on the main thread and is not awaited, so the handler
                // returns at once.
                Device.BeginInvokeOnMainThread(() =>
                {
                    PopupNavigation.Instance.PushAsync(new SettingsContainerPopup(locationView, "Location"), true);
                });
            }
        }


        #endregion

        #region -- Public Helper Methods --

        public override void NextButtonPressed()
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;
                // The base behaviour runs before the scan view is pushed.
                base.NextButtonPressed();
                var findView = new SWTabbedScanView();

                Navigation.PushAsync(findView);
                Device.StartTimer(TimeSpan.FromSeconds(1), this.ClickButtonAgain);
            }
        }

        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Like MenuTap_TappedAsync, this sets the guard and pops the page without scheduling a
        /// reset.
        /// </summary>
        public override void BottomControlBackButtonPressed()
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;
                base.BottomControlBackButtonPressed();
                this.Navigation.PopAsync();
            }
        }

        public override void SoundButtonPressed()
        {
            base.SoundButtonPressed();
            // Flips a static flag, so tone playback changes for every page that reads it, not only
            // this one.
            VariableRateAudioToneManager.enabled = !VariableRateAudioToneManager.enabled;
        }

        /// <summary>
        /// Returns true in both branches, so the platform never does its own back navigation. The
        /// page pops itself once, and later presses are swallowed while the guard stays set.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;

                this.Navigation.PopAsync();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Returning false tells Device.StartTimer not to repeat the callback.
        /// </summary>
        private bool ClickButtonAgain()
        {
            this.ButtonClicked = false;
            return false;
        }



        #endregion
    }
}
