/*
 * Shows a firmware update check screen that runs three checks in a fixed chain and then offers one
 * next step. The first appearance builds the view and starts a two-second timer that asks the
 * traveler for its network state. A connected result marks the cloud row green and runs the IDU
 * check, while any other state marks both the cloud and IDU rows with a red X and goes straight to
 * the ODU check. Both checks write their findings into static fields of TravUpdateConfigurePage,
 * which ShowViewBasedOnResults reads to reveal one of the Continue, Return or Configure WiFi
 * buttons. All navigation handlers share the ButtonClicked flag, which blocks repeat taps until a
 * one-second timer clears it.
 */
using System;
using ZXing;
using Device = Xamarin.Forms.Device;
using Dalvotra.CustomViews.Components;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravUpdateCheckPage : TravUpdateBasePage
    {
        /// <summary>
        /// Static, so a value set before this page is built shows in the version labels InitView
        /// creates. ODUVer is also compared with the traveler's jobODU in checkIDUUpdate to decide
        /// whether both units need updating.
        /// </summary>
        public static string IDUVer { get; set; } = "N/A";
        public static string ODUVer { get; set; } = "N/A";

        public Grid layout, checkGrid;
        public StackLayout infoStack;
        public SizableFontLabel checkingAWSLabel, checkingIDULabel, checkingODULabel, IDUVersionLabel, ODUVersionLabel;
        public Image AWSStatusImage, IDUStatusImage, ODUStatusImage;
        public ActivityIndicator awsIndicator, iduIndicator, oduIndicator;
        /// <summary>
        /// Shared guard for all five navigation handlers. The first tap sets it, and
        /// ClickButtonAgain clears it one second after the navigation call, so a double tap cannot
        /// push or pop two pages.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public SizableFontLabel updateStatusLabel;
        public Button ProceedButton;
        public Button ConfigureButton;
        public Button NoUpdatesButton;
        public TravUpdateCheckVModel vModel;
        /// <summary>
        /// Set by the network-state callback in updateAWSScreen. ShowViewBasedOnResults reads it
        /// only when no update was found, to choose between Return and Configure WiFi.
        /// </summary>
        public bool hasAWSConnection { get; set; }

        /// <summary>
        /// When false (the constructor default), ShowViewBasedOnResults pushes the stowing warning
        /// popup after the results are shown.
        /// </summary>
        public bool stowed { get; set; }
        /// <summary>
        /// Set at the end of InitView, so coming back to this page from a pushed page neither
        /// rebuilds the layout nor restarts the checks.
        /// </summary>
        public bool viewInit { get; set; }

        public TravUpdateCheckPage(bool isStowed = false)
        {
            InitializeComponent();

            vModel = new TravUpdateCheckVModel();

            Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait);
            stowed = isStowed;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // IgnoreDisconnects runs before ObserveDisconnects on every appearance, and
            // OnDisappearing calls IgnoreDisconnects alone. Disconnect observation is therefore
            // tied to the time this page is visible.
            IgnoreDisconnects();
            ObserveDisconnects();

            // InitView also starts the check chain, so the checks run once per page instance and
            // not on each appearance.
            if (!viewInit) InitView();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            IgnoreDisconnects();
        }

        private void InitView()
        {
            // Stays hidden until ShowViewBasedOnResults sets its text and makes it visible.
            updateStatusLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 2,
                FontSize = App.fontSize + 2,
                IsVisible = false

            };

            checkingAWSLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 3,
                FontSize = App.fontSize,
                Text = "Checking WiFi connection and Cloud connectivity..."
            };

            checkingIDULabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 3,
                FontSize = App.fontSize,
                Text = "Checking for IDU update..."
            };

            // The version text is read only when the label is built, so later changes to IDUVer or
            // ODUVer do not update either version label.
            IDUVersionLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 3,
                FontSize = App.fontSize - 2,
                Text = "Current Version: " + IDUVer
            };

            checkingODULabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 3,
                FontSize = App.fontSize,
                Text = "Checking for ODU update..."
            };

            ODUVersionLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 3,
                FontSize = App.fontSize - 2,
                Text = "Current Version: " + ODUVer
            };

            // Each indicator spins in column 0 of its row until the matching check removes it and
            // puts a status image in the same cell.
            awsIndicator = new ActivityIndicator { Color = DalvotraColors.DalvotraBlue(), IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.Center };
            iduIndicator = new ActivityIndicator { Color = DalvotraColors.DalvotraBlue(), IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.Center };
            oduIndicator = new ActivityIndicator { Color = DalvotraColors.DalvotraBlue(), IsVisible = true, IsRunning = true, HorizontalOptions = LayoutOptions.Center };

            AWSStatusImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20)
            };
            IDUStatusImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20)
            };
            ODUStatusImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20)
            };

            // All three buttons start hidden. Each branch of ShowViewBasedOnResults reveals
            // exactly one of them.
            ProceedButton = new Button { Text = "Continue", FontSize = App.fontSize, BackgroundColor = DalvotraColors.DalvotraBlue(), TextColor = Color.White, VerticalOptions = LayoutOptions.End, IsVisible = false, Margin = new Thickness(10, 0, 10, 2) };
            NoUpdatesButton = new Button { Text = "Return", FontSize = App.fontSize, BackgroundColor = DalvotraColors.DalvotraBlue(), TextColor = Color.White, VerticalOptions = LayoutOptions.End, IsVisible = false, Margin = new Thickness(10, 0, 10, 2) };
            ConfigureButton = new Button { Text = "Configure WiFi", FontSize = App.fontSize, BackgroundColor = DalvotraColors.DalvotraBlue(), TextColor = Color.White, VerticalOptions = LayoutOptions.End, IsVisible = false, Margin = new Thickness(10, 0, 10, 2) };
            infoStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            layout = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            // The outer layout gives the top 70% of the height to the check grid and the bottom
            // 30% to the status label and buttons. Both sit in the middle column, which takes 90%
            // of the width, leaving 5% on each side.
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });

            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.05, GridUnitType.Star) });

            grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            // The rows are cloud check, IDU check, IDU version, ODU check and ODU version. They
            // add up to 4 star units, so a check row gets 1/4 of the grid height and each
            // half-height version row gets 1/8.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });

            // Column 0 (30%) holds the indicator or status image and column 1 (70%) holds the
            // text. The check methods rely on these cell positions when they swap indicators for
            // images.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });

            grid.Children.Add(awsIndicator, 0, 0);
            grid.Children.Add(checkingAWSLabel, 1, 0);
            grid.Children.Add(iduIndicator, 0, 1);
            grid.Children.Add(checkingIDULabel, 1, 1);
            grid.Children.Add(IDUVersionLabel, 1, 2);
            grid.Children.Add(oduIndicator, 0, 3);
            grid.Children.Add(checkingODULabel, 1, 3);
            grid.Children.Add(ODUVersionLabel, 1, 4);

            layout.Children.Add(grid, 1, 0);

            infoStack.Children.Add(updateStatusLabel);
            infoStack.Children.Add(ConfigureButton);
            infoStack.Children.Add(ProceedButton);
            infoStack.Children.Add(NoUpdatesButton);
            layout.Children.Add(infoStack, 1, 1);

            ConfigureButton.Clicked += ConfigureButton_Clicked;
            ProceedButton.Clicked += ProceedButton_Clicked;
            NoUpdatesButton.Clicked += NoUpdatesButton_Clicked;

            var pageContent = new ContentView
            {
                Content = layout,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };


            AddPageContent(pageContent);

            statusBar.UpdateStatusProgress(0);

            viewInit = true;

            // Two seconds after the layout is added, updateAWSScreen runs. It returns false, so
            // this timer fires only once, and every later check follows from that single call.
            Device.StartTimer(TimeSpan.FromSeconds(2), updateAWSScreen);
        }

        public bool updateAWSScreen()
        {
            // All UI changes happen inside this callback. Only the Connected state counts as a
            // cloud connection; every other state takes the else branch.
            vModel.traveler.GetNetworkState(delegate (Traveler.NetworkState state, string ssid)
            {
                if (state.Equals(Traveler.NetworkState.Connected))
                {
                    // TravHomePage.hasWifi is set to the hasInternet state when connected and to
                    // isConnected otherwise.
                    TravHomePage.hasWifi = TravHomePage.wifiState.hasInternet;
                    hasAWSConnection = true;
                    checkingAWSLabel.Text = "Connected to Cloud and AWS";
                    // The indicator is removed before the image is added to the same cell (0,0),
                    // so the two never overlap.
                    grid.Children.Remove(awsIndicator);
                    AWSStatusImage.Source = ImageSource.FromResource("Dalvotra.images.GreenCheck.png");
                    grid.Children.Add(AWSStatusImage, 0, 0);
                    // checkIDUUpdate ends by calling checkODUUpdate, so the ODU check runs on both
                    // branches.
                    checkIDUUpdate();
                }
                else
                {
                    TravHomePage.hasWifi = TravHomePage.wifiState.isConnected;
                    hasAWSConnection = false;
                    checkingAWSLabel.Text = "Unable to connect to Cloud and AWS";
                    grid.Children.Remove(awsIndicator);
                    AWSStatusImage.Source = ImageSource.FromResource("Dalvotra.images.RedX.png");
                    grid.Children.Add(AWSStatusImage, 0, 0);

                    // The IDU check is skipped without a connection. Both flags are cleared
                    // because they are static and could still hold values from an earlier visit,
                    // which would otherwise reach the configure page.
                    TravUpdateConfigurePage.IDUAvailable = false;
                    TravUpdateConfigurePage.updateAll = false;

                    grid.Children.Remove(iduIndicator);
                    IDUStatusImage.Source = ImageSource.FromResource("Dalvotra.images.RedX.png");
                    grid.Children.Add(IDUStatusImage, 0, 1);
                    checkingIDULabel.Text = "Unable to check for IDU update";

                    // The ODU check still runs while offline. Its result alone decides whether
                    // Continue is offered in that case.
                    checkODUUpdate();
                }
                return true;
            });
            // Returning false stops the two-second timer after this run. The delegate's own return
            // value is a separate value passed to GetNetworkState.
            return false;
        }

        public void checkIDUUpdate()
        {
            // When an IDU update exists, both branches set IDUAvailable and jobIDUVersion. They
            // differ only in updateAll and in whether jobODUVersion is passed on.
            if (vModel.traveler.isFirmwareUpdateAvailable())
            {
                // If the traveler's jobODU equals ODUVer, only the IDU is updated. Otherwise
                // updateAll is true and both job versions are passed on. For example, with ODUVer
                // still "N/A" and a jobODU holding a real version, the strings differ, so
                // updateAll becomes true.
                if (vModel.traveler.jobODU.Equals(ODUVer))
                {
                    TravUpdateConfigurePage.updateAll = false;
                    TravUpdateConfigurePage.IDUAvailable = true;
                    TravUpdateConfigurePage.jobIDUVersion = vModel.traveler.jobIDU;
                    grid.Children.Remove(iduIndicator);
                    IDUStatusImage.Source = ImageSource.FromResource("Dalvotra.images.Alert.png");
                    grid.Children.Add(IDUStatusImage, 0, 1);
                    checkingIDULabel.Text = "IDU Update Available";
                }
                else
                {
                    TravUpdateConfigurePage.updateAll = true;
                    TravUpdateConfigurePage.IDUAvailable = true;
                    TravUpdateConfigurePage.jobIDUVersion = vModel.traveler.jobIDU;
                    TravUpdateConfigurePage.jobODUVersion = vModel.traveler.jobODU;
                    grid.Children.Remove(iduIndicator);
                    IDUStatusImage.Source = ImageSource.FromResource("Dalvotra.images.Alert.png");
                    grid.Children.Add(IDUStatusImage, 0, 1);
                    checkingIDULabel.Text = "IDU Update Available";
                }
            }
            else
            {
                // With no IDU update, updateAll is also cleared, even if the ODU check that
                // follows finds an ODU update.
                TravUpdateConfigurePage.IDUAvailable = false;
                TravUpdateConfigurePage.updateAll = false;
                grid.Children.Remove(iduIndicator);
                IDUStatusImage.Source = ImageSource.FromResource("Dalvotra.images.GreenCheck.png");
                grid.Children.Add(IDUStatusImage, 0, 1);
                checkingIDULabel.Text = "IDU is up-to-date";
            }
            // The ODU check always runs next and ends in ShowViewBasedOnResults, so the result
            // area appears only after both rows have resolved.
            checkODUUpdate();
        }

        public void checkODUUpdate()
        {
            // ODUAvailable is the only configure-page flag set here. jobODUVersion is set only in
            // the updateAll branch of checkIDUUpdate.
            if (vModel.traveler.isODUFirmwareUpdateAvailable())
            {
                TravUpdateConfigurePage.ODUAvailable = true;
                grid.Children.Remove(oduIndicator);
                checkingODULabel.Text = "ODU Update Available";
                ODUStatusImage.Source = ImageSource.FromResource("Dalvotra.images.Alert.png");
                grid.Children.Add(ODUStatusImage, 0, 3);
            }
            else
            {
                TravUpdateConfigurePage.ODUAvailable = false;
                grid.Children.Remove(oduIndicator);
                checkingODULabel.Text = "ODU is up-to-date";
                ODUStatusImage.Source = ImageSource.FromResource("Dalvotra.images.GreenCheck.png");
                grid.Children.Add(ODUStatusImage, 0, 3);
            }

            ShowViewBasedOnResults();
        }

        public void ShowViewBasedOnResults()
        {
            // Branches are checked in priority order: any update shows Continue, otherwise a cloud
            // connection shows Return, otherwise Configure WiFi. For example, an offline system
            // with an ODU update shows Continue, not Configure WiFi.
            if (TravUpdateConfigurePage.IDUAvailable || TravUpdateConfigurePage.ODUAvailable)
            {
                ProceedButton.IsVisible = true;
                updateStatusLabel.Text = "Update available. Press continue to configure update.";
                updateStatusLabel.IsVisible = true;
            }
            else if (hasAWSConnection)
            {
                NoUpdatesButton.IsVisible = true;
                updateStatusLabel.Text = "Your system is up-to-date.";
                updateStatusLabel.IsVisible = true;
            }
            else
            {
                ConfigureButton.IsVisible = true;
                // The offline message is longer, so the font factor is reduced and the label is
                // allowed four lines instead of two.
                updateStatusLabel.FontSizeFactor = 0.9;
                updateStatusLabel.MaxLines = 4;
                updateStatusLabel.Text = "In order to check for updates, your system needs an internet connection. Press the button below to set up internet on your system.";
                updateStatusLabel.IsVisible = true;
            }
            // The warning is pushed after the result buttons are already shown, whichever branch
            // ran. The page is passed to the popup as its last argument.
            if (!stowed)
            {
                var popup = new WarningPopup(0, "The unit may not be stowed! It is highly recommended that the unit is stowed before performing any updates.", "Proceed to Update", this);
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            }
        }

        private async void NoUpdatesButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                // The await means the one-second reset timer starts only after the pop completes.
                await Navigation.PopAsync();
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        private async void ProceedButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                // TravUpdateConfigurePage is built with no arguments and picks up the static flags
                // set by the check methods above.
                await Navigation.PushAsync(new TravUpdateConfigurePage());
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        private async void ConfigureButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                // This opens the WiFi setup flow with true. The guard resets after one second so
                // the button works again when this page is shown again.
                await Navigation.PushAsync(new TravWifiSetupOverviewPage(true));
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                // Here PopAsync is not awaited, so the reset timer starts immediately rather than
                // after the pop finishes.
                Navigation.PopAsync();
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Returning true on every press stops the default back navigation. The page pops itself
        /// only when the guard is clear, so rapid back presses within one second are ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
            return true;
        }

        /// <summary>
        /// Returning false makes each StartTimer call that schedules this method fire once,
        /// clearing the guard a single time.
        /// </summary>
        private bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }
    }
}
