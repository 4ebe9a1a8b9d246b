/*
 * Shows the settings list and opens a popup editor for the tapped row, with every editor built on
 * one shared SettingsViewModel. The list and its layout are rebuilt on every appearance and again
 * whenever the view model raises onSave, so a save replaces the displayed list. The onSave handler
 * is attached on appearing and detached on disappearing, which keeps one subscription while the
 * page is visible. A tap passes the row's index to SettingSelectionHandler, which maps ranges of
 * indices to popup views.
 */
using System;
using Dalvotra.CustomViews.HeaderViews;
using Dalvotra.CustomViews.ListViews;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.CustomViews.SettingsConfigViews;
using Dalvotra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.BluetoothViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPSettingsPage : WGStandardPage
    {


        SPSettingsListView settings { get; set; }


        DefaultTableHeaderView headerView { get; set; }


        /// <summary>
        /// One instance for the page's lifetime; every popup view receives it, so all editors work
        /// on the same settings object.
        /// </summary>
        SettingsViewModel settingsViewModel;


        public SPSettingsPage() : base(true, "Settings",true, "SLMPro")
        {
            settingsViewModel = new SettingsViewModel();
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.InitView();
            this.SetupDelegation();
        }


        private void SetupDelegation()
        {
            // This is paired with the removal in OnDisappearing; without that removal, each return
            // to the page would add another handler and rebuild the view once per handler on every
            // save.
            settingsViewModel.onSave += SettingsViewModel_onSave;
        }

        protected override void OnDisappearing()
        {
            settingsViewModel.onSave -= SettingsViewModel_onSave;
        }

        private void SettingsViewModel_onSave()
        {
            // Rebuilds the whole list and its frames after a save, replacing the old content of
            // containerView.
            this.InitView();
        }

        private void InitView()
        {

            var test = Width;
            settings = new SPSettingsListView()
            {
                IsGroupingEnabled = true
            };

            headerView = new DefaultTableHeaderView("Settings",ImageSource.FromResource("Dalvotra.images.AddAntennaButton.png"));


            Grid mainGrid = new Grid()
            {
                Margin = new Thickness(0),
                RowSpacing = 10,
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        Height = new GridLength(1,GridUnitType.Star)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1,GridUnitType.Star),
                    }
                },
            };

            Frame container = new Frame()
            {
                Content = settings,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                HasShadow = false,
                CornerRadius = 5
            };

            // The single star row and column give the settings frame all of the grid's space.
            mainGrid.Children.Add(container, 0, 0);


            Frame myContainer = new Frame()
            {
                HasShadow = false,
                Content = mainGrid,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0),
            };

            // Attached to the list just created; each InitView makes a new list, so tap handlers
            // never stack up on one list.
            settings.ItemTapped += (object sender, ItemTappedEventArgs e) =>
            {
                Console.WriteLine("Settings tabpped" +e.ItemIndex.ToString());
                // ItemIndex is the tapped row's position in the list, and the switch below matches
                // on it.
                SettingSelectionHandler(e.ItemIndex);
            };


            containerView.Content = myContainer;
        }

        private async void ShowSettingsPopup()
        {

            var locationView = new LocationSettingsView(settingsViewModel);
            SettingsContainerPopup scp = new SettingsContainerPopup(locationView, "Location");

            // The height is taken from the page width, so the popup content is as tall as the page
            // is wide.
            locationView.HeightRequest = this.Width;
            locationView.VerticalOptions = LayoutOptions.CenterAndExpand;
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(scp);
        }

        private async void SettingSelectionHandler(int settingsIndex)
        {
            Console.WriteLine(String.Format("Settings index {0}", settingsIndex));
            // Indices not listed, such as 0, 2, 5, 11, 14, 18 or any above 20, open nothing.
            // Several indices share a case, so any row in a range opens the same editor: a tap on
            // index 8 falls into the 6 to 10 case and opens Energy Management.
            switch (settingsIndex)
            {
                case 1: //Location
                    var locationView = new LocationSettingsView(settingsViewModel);

                    locationView.HeightRequest = this.Width;
                    locationView.VerticalOptions = LayoutOptions.Center;
                    // The push is posted to the main thread and its task is not awaited, so this
                    // method returns before the popup appears.
                    Device.BeginInvokeOnMainThread(()=> 
                    {
                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new SettingsContainerPopup(locationView, "Location"));
                    });

                    break;
                case 3:
                case 4:
                    var channelScanView = new ChannelScanSettingsView(settingsViewModel);
                    channelScanView.HeightRequest = this.Width;
                    channelScanView.VerticalOptions = LayoutOptions.CenterAndExpand;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new SettingsContainerPopup(channelScanView, "Channel Scanning"));
                    });
                    break;
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                    var energyTracker = new EnergyMngSettingsView(settingsViewModel);
                    energyTracker.HeightRequest = this.Width;
                    energyTracker.VerticalOptions = LayoutOptions.CenterAndExpand;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new SettingsContainerPopup(energyTracker, "Energy Management"));
                    });
                    break;
                case 12:
                case 13:
                    var preampFilterView = new FilterSettingsView(settingsViewModel);
                    preampFilterView.HeightRequest = this.Width;
                    preampFilterView.VerticalOptions = LayoutOptions.CenterAndExpand;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new SettingsContainerPopup(preampFilterView, "Preamplifiers & Filters"));
                    });
                    break;
                case 15:
                case 16:
                case 17:
                    var analyzerView = new SpecAnlyzerSettingsView(settingsViewModel);
                    analyzerView.HeightRequest = this.Width;
                    analyzerView.VerticalOptions = LayoutOptions.CenterAndExpand;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new SettingsContainerPopup(analyzerView, "Spectrum Analyzer"));
                    });
                    break;
                case 19:
                case 20:
                    // As in every case, a new view is built on each tap, so no view state carries
                    // over between popups; only the shared view model persists.
                    var unitSettings = new UnitSettingsView(settingsViewModel);
                    unitSettings.HeightRequest = this.Width;
                    unitSettings.VerticalOptions = LayoutOptions.CenterAndExpand;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new SettingsContainerPopup(unitSettings, "Units"));
                    });
                    break;
            }
        }


    }
}
