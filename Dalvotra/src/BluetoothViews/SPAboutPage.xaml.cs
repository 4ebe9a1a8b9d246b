/*
 * Builds an About screen for the selected SLMPro device that lists its model, serial number, MAC
 * address and software version, and runs the over-the-air update flow from a check-for-update
 * handler. When the view model reports an update, an OTA popup is shown. Its start button calls
 * the view model's StartUpdate. The view model's ready event then calls StartUpdate again after a
 * pause, and its progress events feed the popup's percentage until 100, when navigation pops to
 * the root. The popup, the view model and a one-shot start flag are the state these handlers
 * share.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using Dalvotra.CustomViews.HeaderViews;
using Dalvotra.CustomViews.ListViews;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.Dalvotra.Device.SLMPro;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Dalvotra.BluetoothViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPAboutPage : WGStandardPage
    {   
        OTAPopupView otaPopupView;
        DefaultTableHeaderView headerView;

        /// <summary>
        /// Created once per page instance, so its event subscriptions outlive each popup shown.
        /// </summary>
        SPAboutViewModel viewModel;

        /// <summary>
        /// Set on the first ready event and never cleared here, so the ready handler's work runs at
        /// most once per page instance.
        /// </summary>
        bool initiatedStart = false;

        public SPAboutPage() : base(true, "About", true, "SLMPro")
        {
            InitializeComponent();
            viewModel = new SPAboutViewModel();
            IgnoreDisconnects();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the device list is rebuilt each time the page is shown.
            InitView();
        }

        void InitView()
        {
            // Any other device type leaves the container unchanged.
            if (App.deviceManager.selectedDalvotraDevice.Type != Models.Dalvotra.Enums.DalvotraDevice.SLMPro)
                return;
            var device = ((SLMPro)App.deviceManager.selectedDalvotraDevice);
            headerView = new DefaultTableHeaderView("About", ImageSource.FromResource("Dalvotra.images.AddAntennaButton.png"));
            var deviceInfo = new DeviceInformationListView();
            var updateButton = new Button
            {
                Text = "CHECK FOR UPDATE"
            };
            updateButton.BackgroundColor = DalvotraColors.DalvotraGreen();
            updateButton.TextColor = Color.White;
            updateButton.CornerRadius = 5;
            updateButton.Margin = new Thickness(5);
            updateButton.Clicked += Button_Clicked;
            // Star heights are relative: .9 and .1 split the height 90% to 10%, and the list fills
            // the first row.
            var layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(.9, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(.1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            layout.Children.Add(deviceInfo, 0, 0);
            Frame frame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(5, 10, 5, 0),
                CornerRadius = 5,
                BackgroundColor = Color.White,
                HasShadow = false,
                Content = layout
            };
            // Insertion order is display order.
            ObservableCollection<DeviceInfoItem> items = new ObservableCollection<DeviceInfoItem>();
            string model = device.GetModelNumber();
            Console.WriteLine($"Model {model}");
            items.Add(new DeviceInfoItem { ItemTitle = "Model#", ItemValue = device.GetModelNumber() });
            items.Add(new DeviceInfoItem { ItemTitle = "Serial#", ItemValue = device.GetSerialNumber() });
            items.Add(new DeviceInfoItem { ItemTitle = "Mac Address", ItemValue = device.MacAddress});
            items.Add(new DeviceInfoItem { ItemTitle = "Software Version", ItemValue = device.GetSoftwareRevision() });
            deviceInfo.ItemsSource = items;

            // Replaces the container's previous content, so repeated appearances swap in a fresh
            // frame instead of stacking.
            containerView.Content = frame;
        }
  
        void Button_Clicked(object sender, EventArgs e)
        {
            // The lambda receives the update check's result and picks between the OTA popup and a
            // plain notice.
            viewModel.CheckForUpdate((bool updateAvailable) => {
                if (updateAvailable)
                {
                    ShowOtaPopup();
                }
                else
                {
                    ShowPopup("No Updates", null);
                }
            });
        }

        void SetupDelegation()
        {
        }

        async void ShowOtaPopup()
        {
            // Each call makes a new popup and attaches its cancel and start handlers to that
            // instance.
            otaPopupView = new OTAPopupView();
            otaPopupView.OnCancelPressed += HideOTAPopup;
            otaPopupView.OnStartUpdatePressed += Start;
            // Removing before adding keeps exactly one subscription on the long-lived view model,
            // even when the popup is opened many times.
            viewModel.OnReadyToStart -= ViewModel_OnReadyToStart;
            viewModel.OnReadyToStart += ViewModel_OnReadyToStart;
            viewModel.OnUpdatedOTACompletion -= ViewModel_OnUpdatedOTACompletionAsync;
            viewModel.OnUpdatedOTACompletion += ViewModel_OnUpdatedOTACompletionAsync;
            await PopupNavigation.Instance.PushAsync(otaPopupView);
        }

        void Start()
        {
            otaPopupView.UpdateStatusText("Preparing for update....");
            viewModel.StartUpdate();
            // Set after the request is made, and cleared when progress reaches 100.
            otaInProcess = true;
        }

        void ViewModel_OnReadyToStart()
        {
            if (!initiatedStart)
            {
                otaPopupView.UpdateStatusText("Updating....Please wait");
                initiatedStart = true;
                // Blocks the calling thread for five seconds before the popup is hidden and
                // StartUpdate is called.
                Thread.Sleep(5000);
                HidePopup();
                viewModel.StartUpdate();
            }
        }

        async void ViewModel_OnUpdatedOTACompletionAsync(int percentComlete)
        {
            otaPopupView.UpdateDownloadPercent(percentComlete);
            // Only an exact 100 ends the flow, so 99 just updates the shown percentage.
            if (percentComlete == 100)
            {
                Thread.Sleep(1000);
                await Navigation.PopToRootAsync();
                otaInProcess = false;
            }
        }

        async void HideOTAPopup()
        {
            // Only removes the popup; the handlers stay attached to that instance.
            await PopupNavigation.Instance.RemovePageAsync(otaPopupView);
        }
    }
}
