/*
 * Shows towers on a map centered on the view model's origin. The constructor subscribes to the
 * origin event, each appearance rebuilds the map and starts tower updates, and disappearing shuts
 * the view model down. The map is built only once an origin exists, so an origin that arrives
 * later triggers the rebuild through the event.
 */
using System;
using Dalvotra.CustomViews.MapViews;
using Dalvotra.Models.TowerData;
using Dalvotra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace Dalvotra.BluetoothViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPViewTowersPage : WGStandardPage
    {
        SPMapView map;
        SPViewTowersViewModel viewModel;


        public SPViewTowersPage() : base(true, "Tower Viewer", true, "SLMPro")
        {
            InitializeComponent();
            viewModel = new SPViewTowersViewModel();
            // The handler is attached once here rather than on each appearance, so repeated visits
            // don't stack duplicate subscriptions.
            SetupHandlers();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            InitView();
            InitiateTowerUdpates();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops the tower updates that OnAppearing started.
            viewModel.Shutdown();
        }

        void SetupHandlers()
        {
            viewModel.OnOriginSet += (origin) =>
            {
                System.Console.WriteLine("Update Map Origin ");
                InitView();
            };
        }

        private void InitView()
        {
            // With no origin yet, containerView keeps its previous content until OnOriginSet
            // fires.
            if (viewModel.origin != null)
            {
                System.Console.WriteLine("SETUP MAP");
                var pos = new Position(viewModel.origin.Latitude, viewModel.origin.Longitude);
                // A new map replaces any earlier one each call, so the local towers are added
                // again below rather than carried over.
                map = new SPMapView(pos, SPMapView.MapType.ImagePin, false);
                Frame frame = new Frame
                {
                    Content = map,
                    Padding = new Thickness(0),
                    CornerRadius = 0,
                    Margin = new Thickness(0, 0, 0, 0),
                    HasShadow = false
                };
                containerView.Content = frame;

                if (App.towerDataManager.localTowerData.Count > 0)
                {
                    foreach (Tower tower in App.towerDataManager.localTowerData)
                    {
                        map.AddTower(tower);
                    }
                }
            }
        }


        private void InitiateTowerUdpates()
        {
            viewModel.BeginTowerUpdates();
        }
    }
}
