/*
 * Drives the firmware update screen for a Traveler unit, for the IDU, the ODU or both in turn.
 * InitView builds the layout in code and starts the update through the view model a second later.
 * Progress events fill the circular bar, and a repeating timer raises a stall popup when the
 * percentage stops moving. After an IDU update reaches 100 the page watches for the unit dropping
 * off and reconnects with retries. It then reruns setup and waits for a status message before
 * offering Done or Continue. Button text doubles as page state, and the Cancel button's click
 * handler branches on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using Dalvotra.Utility;
using Dalvotra.ViewModels.Trav;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravUpdatePage : TravUpdateBasePage
    {
        public string imagePath { get; set; }
        /// <summary>
        /// Selects which branches run in the progress and status handlers, and whether the stall
        /// monitor starts in startUpdate.
        /// </summary>
        public TravUpdateConfigurePage.Update chosenUpdate;

        /// <summary>
        /// Debounce flag for the menu tap and the hardware back button, cleared one second later by
        /// ClickButtonAgain.
        /// </summary>
        public bool ButtonClicked { get; set; } = false;
        public TravSoftwareUpdateViewModel viewModel = new TravSoftwareUpdateViewModel();

        Button ContinueButton;
        Button UpdateButton;
        Button CancelButton;
        Label doNotTurnOffLabel;
        Label softwareupdatinglabel;
        Syncfusion.XForms.ProgressBar.SfCircularProgressBar progressbar;
        Grid content;
        StackLayout updatingStack;
        /// <summary>
        /// Replaced by a new instance in InitView, so only that instance is shown in the layout.
        /// </summary>
        public ActivityIndicator activityIndicator = new ActivityIndicator();
        /// <summary>
        /// Set once an ODU information read has been requested, so repeated status events trigger
        /// only one read.
        /// </summary>
        public bool oduinfoCmdCalled = false;
        public bool oduInfoUpdated = false;
        public TravUpdatePage(TravUpdateConfigurePage.Update update)
        {
            InitializeComponent();
            chosenUpdate = update;
        }
        public bool deviceDisconnected = false;
        public bool updateStarted = false;
        public bool percentStarted;
        /// <summary>
        /// True after an IDU update reaches 100, so that OnAppearing attaches the reboot disconnect
        /// handler instead of the normal one.
        /// </summary>
        public bool reintReconnectDisconnect = false;
        protected override void OnDisappearing()
        {
            // Leaving the page closes the view model and drops the disconnect observer and both
            // progress handlers. Setting updateError stops MonitorPercentStatus from raising
            // another stall popup until the percentage moves again.
            base.OnDisappearing();
            viewModel.close();
            IgnoreDisconnects();
            viewModel.OnIDUFirmwareDownloadProgressChangedd -= ViewModel_OnIDUFirmwareUpdateProgressChanged;
            viewModel.OnODUFirmwareDownloadProgessChanged -= ViewModel_OnODUFirmwareUpdateProgressChanged;
            updateError = true;
        }
        public bool setupComplete = false;
        public bool updateComplete = false;
        public bool updateError = false;
        /// <summary>
        /// Setup completed through the event path. The handler removes itself so it fires only once
        /// per setup. It then starts listening for the first IDU status, which finishes the flow.
        /// </summary>
        private void ViewModel_OnSetupComplete()
        {
            setupComplete = true;
            viewModel.OnSetupComplete -= ViewModel_OnSetupComplete;
            viewModel.OnSendIDUStatusToView += IDUViewModel_OnSendIDUStatusToView;
            Device.BeginInvokeOnMainThread(() =>
            {
                softwareupdatinglabel.Text = "Waiting for data...";
            });
        }
        /// <summary>
        /// Counts failed reconnections. Four retries after the first attempt are allowed before
        /// giving up.
        /// </summary>
        public int reconnectionAttempts = 0;
        /// <summary>
        /// Callback passed to waitForReconnection. A null device means that attempt failed. A
        /// non-null device means the unit came back after its reboot.
        /// </summary>
        public async void HandleSuccessfulReconnection(Dalvotra.Models.Bluetooth.Interfaces.IDalvotraDevice device)
        {
            if (device != null)
            {
                try
                {
                    // Dismisses the stall popup if one is showing. The empty catch covers the case
                    // where there is nothing to pop.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                }
                catch { };

                // Gives the reconnected unit five seconds before the view model reopens the link.
                await Task.Delay(TimeSpan.FromSeconds(5));

                viewModel.open();

                // The firmware transfer is over, so further progress events are no longer shown.
                viewModel.OnIDUFirmwareDownloadProgressChangedd -= ViewModel_OnIDUFirmwareUpdateProgressChanged;
                viewModel.OnODUFirmwareDownloadProgessChanged -= ViewModel_OnODUFirmwareUpdateProgressChanged;

                // Swaps the reboot disconnect handler for the normal one. Clearing the flag keeps
                // a later OnAppearing on the normal handler too.
                IgnoreDisconnects();
                reintReconnectDisconnect = false;
                ObserveDisconnects();

                softwareupdatinglabel.Text = "Checking connection...";
                await Task.Delay(TimeSpan.FromSeconds(2));

                doNotTurnOffLabel.IsVisible = false;
                viewModel.OnSetupComplete += ViewModel_OnSetupComplete;
                // Setup can finish through OnSetupComplete. The ten-second one-shot
                // CheckConnection is a fallback that polls the view model if the event has not
                // arrived.
                viewModel.runSetup();
                Device.StartTimer(TimeSpan.FromSeconds(10), CheckConnection);
                deviceDisconnected = false;
            }
            else
            {
                // Example: after the first failure reconnectionAttempts becomes 1 and the label
                // reads attempt 2. After the fifth failure the count is already 4, so the Return
                // button is shown instead.
                if (reconnectionAttempts < 4)
                {
                    reconnectionAttempts += 1;
                    softwareupdatinglabel.Text = String.Format("Reconnecting to device... Connection attempt: {0}", reconnectionAttempts + 1);
                    App.deviceManager.waitForReconnection(TravHomePage.serialNumber, HandleSuccessfulReconnection, Dalvotra.Models.Dalvotra.WDAL.TargettedProduct.Travler);
                }
                else
                {
                    softwareupdatinglabel.Text = "There was trouble reconnecting after the update.";
                    CancelButton.Text = "Return";
                    CancelButton.IsVisible = true;
                }
            }

        }

        /// <summary>
        /// Timer callback. Returning false makes Device.StartTimer run it only once.
        /// </summary>
        public bool CheckConnection()
        {
            CheckConnectionStatus();
            return false;
        }
        /// <summary>
        /// Fallback for when OnSetupComplete has not fired yet. It polls viewModel.setupCompleted
        /// once a second, up to five times.
        /// </summary>
        public async void CheckConnectionStatus()
        {
            if (!setupComplete)
            {
                // Detaches the event handler first, so a late OnSetupComplete cannot subscribe the
                // status handler a second time alongside this path.
                viewModel.OnSetupComplete -= ViewModel_OnSetupComplete;
                int count = 0;
                bool checkPass = false;
                while (count < 5)
                {
                    setupComplete = viewModel.setupCompleted;
                    if (setupComplete)
                    {
                        checkPass = true;
                        // Setting count past the limit ends the loop. The one-second delay below
                        // still runs once more before exit.
                        count = 6;
                    }
                    else
                    {
                        count++;
                    }
                    await Task.Delay(TimeSpan.FromSeconds(1));
                }
                if (checkPass)
                {
                    viewModel.OnSendIDUStatusToView += IDUViewModel_OnSendIDUStatusToView;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        softwareupdatinglabel.Text = "Waiting for data...";
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        softwareupdatinglabel.Text = "There was an issue establishing the connection to the IDU. Please restart the unit and the app and try again.";
                    });
                }
            }
        }
        /// <summary>
        /// Disconnect callback used while the IDU reboots after its update. The deviceDisconnected
        /// guard makes repeated callbacks start only one wait and reconnect cycle.
        /// HandleSuccessfulReconnection clears that guard afterwards.
        /// </summary>
        public bool DisconnectedFromDeviceUpdate()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!deviceDisconnected)
                {
                    deviceDisconnected = true;
                    Console.WriteLine("Device Disconnected after update");
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        viewModel.close();
                        doNotTurnOffLabel.IsVisible = false;
                        softwareupdatinglabel.Text = "Waiting for IDU to reboot...";

                        // Waits thirty seconds for the IDU to reboot before starting to wait for
                        // it to reappear.
                        await Task.Delay(TimeSpan.FromSeconds(30));
                        softwareupdatinglabel.Text = "Reconnecting to device...";

                        App.deviceManager.waitForReconnection(TravHomePage.serialNumber, HandleSuccessfulReconnection, Dalvotra.Models.Dalvotra.WDAL.TargettedProduct.Travler);
                    });
                }
            });
            return true;
        }

        public void ObserveUpdateDisconnects()
        {
            App.deviceManager.SetupForDisconnect(DisconnectedFromDeviceUpdate);
        }

        /// <summary>
        /// The first appearance builds the view and starts the update. A later return to the page
        /// only reattaches the progress handlers and reopens the view model. It then picks the
        /// disconnect handler for the current phase.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            updateError = false;
            if (!updateStarted)
            {
                InitView();
                IgnoreDisconnects();
                ObserveDisconnects();
            }
            else
            {
                viewModel.OnIDUFirmwareDownloadProgressChangedd += ViewModel_OnIDUFirmwareUpdateProgressChanged;
                viewModel.OnODUFirmwareDownloadProgessChanged += ViewModel_OnODUFirmwareUpdateProgressChanged;
                viewModel.open();
                if (reintReconnectDisconnect)
                {
                    ObserveUpdateDisconnects();
                }
                else
                {
                    ObserveDisconnects();
                }
            }
        }

        //Function to prevent multiple clicks
        private bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }

        /// <summary>
        /// Builds the whole page layout in code and hooks the progress events. It also schedules
        /// startUpdate one second out. It runs only on the first appearance.
        /// </summary>
        void InitView()
        {
            softwareupdatinglabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = App.fontSize + 5,
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 15, 15, 0)
            };

            // For the ALL choice no text is set here. The label stays empty until the first IDU
            // progress event writes to it.
            if (chosenUpdate.Equals(TravUpdateConfigurePage.Update.IDU))
            {
                softwareupdatinglabel.Text = "IDU update in progress...";
            }
            else if (chosenUpdate.Equals(TravUpdateConfigurePage.Update.ODU))
            {
                softwareupdatinglabel.Text = "ODU update in progress...";
            }

            doNotTurnOffLabel = new Label
            {
                Text = "Please do not turn off your system",
                FontAttributes = FontAttributes.Bold,
                FontSize = App.fontSize + 2,
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 15, 15, 0)
            };

            CancelButton = new Button
            {
                Text = "Cancel",
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            ContinueButton = new Button
            {
                Text = "Continue",
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            CancelButton.Clicked += CancelButton_Clicked;
            ContinueButton.Clicked += ContinueButton_Clicked;

            progressbar = new Syncfusion.XForms.ProgressBar.SfCircularProgressBar
            {
                ProgressColor = DalvotraColors.DalvotraBlue(),
                Minimum = 0,
                Maximum = 100,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Progress = 0,
                Margin = new Thickness(15, 15, 15, 0)
            };

            activityIndicator = new ActivityIndicator
            {
                IsVisible = false,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true
            };
            var contentGrid = new Grid();
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            var progressbarLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = App.fontSize,
                TextColor = DalvotraColors.DalvotraBlue()
            };
            // The percentage text is bound to the bar's Progress value. Setting Progress anywhere
            // also updates this label, for example 42 shows as "42%".
            progressbarLabel.BindingContext = progressbar;
            progressbarLabel.SetBinding(Label.TextProperty, new Binding("Progress", stringFormat: "{0}%"));

            var completeLabel = new Label
            {
                Text = "complete",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = App.fontSize,
                TextColor = DalvotraColors.DalvotraBlue()
            };

            Grid.SetRow(progressbarLabel, 0);
            Grid.SetRow(completeLabel, 1);

            contentGrid.Children.Add(progressbarLabel);
            contentGrid.Children.Add(completeLabel);

            progressbar.Content = contentGrid;
            //Stack
            updatingStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Children =
                {
                    softwareupdatinglabel,
                    doNotTurnOffLabel,
                    progressbar,
                    activityIndicator
                }
            };

            // Two rows split three to one: the status stack above and the single button below.
            content = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star) });
            content.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) });

            content.Children.Add(updatingStack, 0, 0);
            content.Children.Add(CancelButton, 0, 1);

            var contentView = new ContentView
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = content
            };

            AddPageContent(contentView);

            statusBar.UpdateStatusProgress(2);

            // One-shot start: startUpdate returns false, so the update begins exactly once, a
            // second after the view is built.
            Device.StartTimer(TimeSpan.FromSeconds(1), startUpdate);
            viewModel.OnIDUFirmwareDownloadProgressChangedd += ViewModel_OnIDUFirmwareUpdateProgressChanged;
            viewModel.OnODUFirmwareDownloadProgessChanged += ViewModel_OnODUFirmwareUpdateProgressChanged;
        }

        /// <summary>
        /// Marks the update as started, which changes OnAppearing's branch, and asks the view model
        /// to begin. The thirty-second stall monitor starts here only for the IDU choice. For ODU
        /// it starts from the first positive progress event, and for ALL it is not started at all.
        /// </summary>
        public bool startUpdate()
        {
            updateStarted = true;
            viewModel.startFirmwareUpdate(chosenUpdate);
            if (chosenUpdate.Equals(TravUpdateConfigurePage.Update.IDU))
            {
                Device.StartTimer(TimeSpan.FromSeconds(30), MonitorPercentStatus);
            }
            return false;
        }
        private void ContinueButton_Clicked(object sender, EventArgs e)
        {
            ContinueButton.IsVisible = false;
            UpdateButton.IsVisible = true;
        }

        /// <summary>
        /// Runs once per setup on the first IDU status after reconnection, then unsubscribes
        /// itself. For ALL it polls up to five seconds for an available ODU update. It either
        /// offers Continue to go on to the ODU or reports that both parts are done.
        /// </summary>
        private async void IDUViewModel_OnSendIDUStatusToView(string iduStatus)
        {
            viewModel.OnSendIDUStatusToView -= IDUViewModel_OnSendIDUStatusToView;
            viewModel.traveler.GetIDUInformation();
            int timeoutCount = 0;
            bool oduUpdate = false;
            if (chosenUpdate.Equals(TravUpdateConfigurePage.Update.ALL))
            {
                softwareupdatinglabel.Text = "Checking for ODU update...";
                while (timeoutCount < 5)
                {
                    oduUpdate = viewModel.traveler.isODUFirmwareUpdateAvailable();
                    if (oduUpdate)
                    {
                        // Forces the loop to end as soon as an ODU update is reported.
                        timeoutCount = 6;
                    }
                    else
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        timeoutCount++;
                    }
                }

                if (oduUpdate)
                {
                    CancelButton.Text = "Continue";
                    CancelButton.IsVisible = true;
                    softwareupdatinglabel.Text = "IDU Update completed.";
                    doNotTurnOffLabel.Text = "Press continue to update ODU";
                    doNotTurnOffLabel.IsVisible = true;
                    activityIndicator.IsVisible = false;
                    progressbar.Progress = 0;
                }
                else
                {
                    CancelButton.Text = "Done";
                    CancelButton.IsVisible = true;
                    doNotTurnOffLabel.Text = "The ODU is already up to date. No update is needed.";
                    doNotTurnOffLabel.IsVisible = true;
                    softwareupdatinglabel.Text = "Update completed.";
                    activityIndicator.IsVisible = false;
                }

            }
            else
            {
                CancelButton.Text = "Done";
                CancelButton.IsVisible = true;
                softwareupdatinglabel.Text = "Update completed.";
                activityIndicator.IsVisible = false;
            }

        }

        /// <summary>
        /// Subscribed only after an ODU update reaches 100. It waits for one of the three listed
        /// status codes before requesting the ODU information. Success and failure both end the
        /// flow with a Done button and differ only in the message.
        /// </summary>
        private void ViewModel_OnSendIDUStatusToView(string iduStatus)
        {
            Console.WriteLine("===============================> IDU Status " + iduStatus);

            if (!oduinfoCmdCalled)
            {
                if (iduStatus.Equals("4120") || iduStatus.Equals("4127") || iduStatus.Equals("4130"))
                {
                    oduinfoCmdCalled = true;
                    viewModel.traveler.UpdateODUInformation(delegate (bool isSuccessful)
                    {
                        if (isSuccessful)
                        {
                            oduInfoUpdated = true;
                            viewModel.OnSendIDUStatusToView -= ViewModel_OnSendIDUStatusToView;

                            CancelButton.Text = "Done";
                            CancelButton.IsVisible = true;
                            softwareupdatinglabel.Text = "Update completed.";
                            activityIndicator.IsVisible = false;
                        }
                        else
                        {
                            oduInfoUpdated = true;
                            viewModel.OnSendIDUStatusToView -= ViewModel_OnSendIDUStatusToView;

                            CancelButton.Text = "Done";
                            CancelButton.IsVisible = true;
                            softwareupdatinglabel.Text = "There was an issue reading the information from the unit. You may need to restart the app and the unit in order to regain normal functionality.";
                            activityIndicator.IsVisible = false;
                        }

                        return true;
                    });
                }
            }
        }

        /// <summary>
        /// The button's text acts as the page state. "Done" goes home, "Continue" opens a new page
        /// for the ODU update, and "Return" goes back to the grid page. Any other text, which
        /// starts as "Cancel", cancels the update before going home.
        /// </summary>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {

            if (CancelButton.Text == "Done")
            {
                await Navigation.PushAsync(new TravHomePage(false));
            }
            else if (CancelButton.Text.Equals("Continue"))
            {
                await Navigation.PushAsync(new TravUpdatePage(TravUpdateConfigurePage.Update.ODU));
            }
            else if (CancelButton.Text.Equals("Return"))
            {
                await Navigation.PushAsync(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false));
            }
            else
            {
                viewModel.cancelUpdate();
                await Navigation.PushAsync(new TravHomePage(false));
            }
        }

        /// <summary>
        /// Stall check on a repeating timer. It returns true, so it keeps firing even after
        /// updateComplete makes it do nothing. Example: at the first tick percent is 12 and
        /// lastPercent is 0, so lastPercent becomes 12. If percent is still 12 at the next tick,
        /// the popup is shown.
        /// </summary>
        public bool MonitorPercentStatus()
        {
            if (!updateComplete)
            {
                if (percent.Equals(lastPercent))
                {
                    // updateError limits the popup to one per stall. It is cleared again only when
                    // the percentage changes.
                    if (!updateError)
                    {
                        updateError = true;
                        DisplayErrorPopup();
                    }
                }
                else
                {
                    lastPercent = percent;
                    updateError = false;
                }
            }
            return true;
        }

        private async void DisplayErrorPopup()
        {
            WarningPopup popup = new WarningPopup(0, "The update may have stalled. You may need to restart the IDU and app in order to continue.", "Wait", this);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
        }
        /// <summary>
        /// ODU progress is handled only when the ODU alone was chosen. An ALL run reaches it
        /// through the new ODU page that Continue opens.
        /// </summary>
        private void ViewModel_OnODUFirmwareUpdateProgressChanged(int percentComplete)
        {

            if (chosenUpdate == TravUpdateConfigurePage.Update.ODU)
            {
                // A 100 counts as completion only after a lower value has been seen, so a leading
                // 100 before the download starts is ignored.
                if (percentComplete == 100)
                {
                    if (percentStarted)
                    {
                        updateComplete = true;
                        viewModel.OnODUFirmwareDownloadProgessChanged -= ViewModel_OnODUFirmwareUpdateProgressChanged;
                        CancelButton.Text = "Done";
                        CancelButton.IsVisible = false;
                        percentStarted = false;
                        softwareupdatinglabel.Text = "Update completed. Waiting for ODU to reboot...";
                        progressbar.IsVisible = false;
                        activityIndicator.IsVisible = true;
                        doNotTurnOffLabel.IsVisible = false;
                        oduinfoCmdCalled = false;

                        // After the ODU reboots, an IDU status event leads to the ODU information
                        // read in ViewModel_OnSendIDUStatusToView.
                        viewModel.OnSendIDUStatusToView += ViewModel_OnSendIDUStatusToView;
                    }
                }
                else
                {
                    softwareupdatinglabel.Text = "Downloading ODU update...";
                    percentStarted = true;
                }

                // After completion percentStarted is false, so the final 100 does not pass through
                // here.
                if (percentStarted)
                {
                    // Starts the twenty-five-second stall monitor once, on the first positive
                    // percentage.
                    if (percentComplete > 0 && !monitorLaunched)
                    {
                        monitorLaunched = true;
                        Device.StartTimer(TimeSpan.FromSeconds(25), MonitorPercentStatus);
                    }
                    progressbar.Progress = percentComplete;
                    percent = percentComplete;
                }

            }
        }

        public bool monitorLaunched = false;
        public int percent = 0;
        public int lastPercent = 0;
        /// <summary>
        /// Handles IDU progress for both the IDU and ALL choices. At 100 it switches to the reboot
        /// disconnect handler. It also hides the bar and the button while the unit swaps images.
        /// </summary>
        private void ViewModel_OnIDUFirmwareUpdateProgressChanged(int percentComplete, FirmwareImageState imageState, OTAState oTAState)
        {
            if (chosenUpdate != TravUpdateConfigurePage.Update.ODU)
            {
                progressbar.Progress = percentComplete;
                percent = percentComplete;
                if (!monitorLaunched)
                {
                    monitorLaunched = true;
                }
                if (percentComplete == 100)
                {
                    updateComplete = true;
                    viewModel.OnIDUFirmwareDownloadProgressChangedd -= ViewModel_OnIDUFirmwareUpdateProgressChanged;
                    IgnoreDisconnects();
                    IgnoreDisconnects();
                    ObserveUpdateDisconnects();
                    // Makes OnAppearing reattach the reboot disconnect handler if the page is
                    // shown again before reconnection.
                    reintReconnectDisconnect = true;
                    CancelButton.Text = "Done";
                    softwareupdatinglabel.Text = "Swapping new image...";
                    doNotTurnOffLabel.Text = "This process may take a few minutes to complete";
                    activityIndicator.IsVisible = true;
                    progressbar.IsVisible = false;
                    CancelButton.IsVisible = false;
                }
                else
                {
                    softwareupdatinglabel.Text = "Downloading IDU update...";
                }
            }

        }

        /// <summary>
        /// Menu tap goes home. The flag and the one-second timer ignore repeated taps within that
        /// second.
        /// </summary>
        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PushAsync(new TravHomePage(false));
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Returning true suppresses the default back navigation. The page pushes the home page
        /// instead, with the same one-second debounce as the menu tap.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PushAsync(new TravHomePage(false));
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
            return true;
        }
    }
}
