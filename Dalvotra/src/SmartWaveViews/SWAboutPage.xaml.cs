/*
 * Shows a read-only list of the selected device's model, serial number, MAC address and software
 * version inside a framed grid. The page title and model label come from the shared display name
 * set by the quick point flow. While that name still holds its placeholder, the model shows as
 * "Antenna" and the status view is hidden. The list is rebuilt on each appearance, and back and
 * menu taps pop the page once, guarded by ButtonClicked.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Dalvotra.CustomViews;
using Dalvotra.CustomViews.ListViews;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Models.Dalvotra;
using Dalvotra.Models.Dalvotra.Enums;
using Dalvotra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Dalvotra.SmartWaveViews.QuickPointBasePage;

namespace Dalvotra.SmartWaveViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SWAboutPage : WGStandardPage
    {
        private CustomViews.HeaderViews.DefaultTableHeaderView headerView;

        private readonly SWAboutViewModel _sWAboutViewModel;

        /// <summary>
        /// Text shown after "Dalvotra " in the Model# row; it falls back to "Antenna" when no
        /// display name has been fetched.
        /// </summary>
        public string ModelText;

        private bool ButtonClicked { get; set; }

        /// <summary>
        /// _displayName is read here before the constructor body runs, so the title is "Dalvotra
        /// Display Name" when no name has been fetched yet.
        /// </summary>
        public SWAboutPage() : base(true, "About", true, "Dalvotra " + _displayName)
        {
            InitializeComponent();
            ButtonClicked = false;
            ModelText = _displayName;
            if (_displayName.Equals("Display Name"))
            {
                ModelText = "Antenna";
                slmProStatusView.IsVisible = false;
            }
            _sWAboutViewModel = new SWAboutViewModel();
            // Disconnect observation starts off and is turned on only in OnAppearing, so it
            // applies only while the page is visible.
            IgnoreDisconnects();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitView();
            ObserveDisconnects();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IgnoreDisconnects();
        }

        void InitView()
        {
            // For a device that is not a SmartWave, the content is left as it is.
            if (App.deviceManager.selectedDalvotraDevice.Type != DalvotraDevice.SmartWave)
                return;

            Models.Dalvotra.Device.SmartWave.SmartWave wave = (Models.Dalvotra.Device.SmartWave.SmartWave)App.deviceManager.selectedDalvotraDevice;
            headerView = new CustomViews.HeaderViews.DefaultTableHeaderView("About", displayImage);
            DeviceInformationListView infoListView = new DeviceInformationListView();
            // Star heights of 0.9 and 0.1 give the list nine tenths of the frame; nothing is
            // placed in the second row, which leaves space below the list.
            Grid listWrapper = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.9, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            listWrapper.Children.Add(infoListView, 0, 0);
            Frame listFrame = new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(5, 10, 5, 0),
                HasShadow = false,
                CornerRadius = 5,
                BackgroundColor = Color.White,
                Content = listWrapper
            };

            ObservableCollection<DeviceInfoItem> _dataSource = new ObservableCollection<DeviceInfoItem>();
            // The model number read from the device is only written to the console; the Model# row
            // uses ModelText instead.
            String model = wave.GetModelNumber();
            System.Console.WriteLine("Model "+ model);
            _dataSource.Add(new DeviceInfoItem { ItemTitle = "Model#", ItemValue = "Dalvotra " + ModelText });
            _dataSource.Add(new DeviceInfoItem { ItemTitle = "Serial#", ItemValue = wave.GetSerialNumber() });
            _dataSource.Add(new DeviceInfoItem { ItemTitle = "Mac Address", ItemValue = wave.MacAddress });
            _dataSource.Add(new DeviceInfoItem { ItemTitle = "Software Version", ItemValue = wave.GetSoftwareRevision() });
            infoListView.ItemsSource = _dataSource;
            containerView.Content = listFrame;
        }

        private bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }

        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Returns true in both branches, so the system never pops the page itself; the page pops
        /// itself once, on the first press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
                return true;
            }
            else
            {
                return true;
            }
        }
    }
}
