/*
 * Shows scan results: a header with scan progress and channel counts above a list of tower data
 * from its view model, and opens a single-channel page for a tapped tower. Each appearance calls
 * the view model's Setup, rebuilds the layout, then subscribes the new header to the view model's
 * progress and count events. On leaving, those handlers are removed before Teardown. SetupHandlers
 * binds to the header that InitView creates, so the order in OnAppearing must stay as it is.
 */
using System;
using Dalvotra.BluetoothViews;
using Dalvotra.CustomViews.HeaderViews;
using Dalvotra.CustomViews.ListViews;
using Dalvotra.Models;
using Dalvotra.Models.TowerData;
using Dalvotra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.BluetoothViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPScanResultsPage : WGStandardPage
    {
        SPChannelListView ChannelList { get; set; }


        ListView dalvotraDeviceLV { get; set; }


        /// <summary>
        /// ViewModel call back handlers
        /// </summary>
        private UpdatedScanProgress scanProgressDelegate;
        private UpdatedChannelCount channelCountDelegate;

        SPScanResultsViewModel viewModel;

        ChannelListHeaderView header;

        public SPScanResultsPage() : base(true, "Scan Results", true, "SLMPro")
        {
            viewModel = new SPScanResultsViewModel();
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.Setup();
            this.InitView();
            this.SetupHandlers();
            Title = "Scan Results";
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Console.WriteLine("Leaving Scan Results Page");
            // Uses the delegates saved in SetupHandlers, so the handlers removed are the ones that
            // were added, and the view model stops calling into this page's header once it leaves.
            viewModel.OnUpdatedScanProgress -= scanProgressDelegate;
            viewModel.OnUpdatedChannelCount -= channelCountDelegate;
            viewModel.Teardown();
           
        }


        //Establish delegate subscrpitions
        void SetupHandlers()
        {
            // Needs the header built by InitView, which is why OnAppearing calls this method after
            // it.
            scanProgressDelegate = header.Updated;
            viewModel.OnUpdatedScanProgress += scanProgressDelegate;
            channelCountDelegate = header.UpdatedCount;
            viewModel.OnUpdatedChannelCount += channelCountDelegate;
        }


        private void InitView()
        {
            ChannelList = new SPChannelListView()
            {
                
                Margin = new Thickness(10,10,10,0),
                ItemsSource = viewModel.fullLocalTowerData,
            };


            Grid mainGrid = new Grid();
            // The two star rows split the height 0.3 to 0.7: with 600 units free, the header gets
            // 180 and the channel list 420.
            mainGrid.RowDefinitions.Add
                (new RowDefinition()
                {
                    Height = new GridLength(.3, GridUnitType.Star)
                });
            mainGrid.RowDefinitions.Add
                (new RowDefinition()
                {
                    Height = new GridLength(.7, GridUnitType.Star)
                });

            mainGrid.ColumnDefinitions.Add
                (new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });


            header = new ChannelListHeaderView()
            {
                Margin = new Thickness(10, 0, 10, 0)
            };
            // Read from the view model after OnAppearing has already called Setup.
            header.UpdatedScanChannels(viewModel.channelsToScan);


            BoxView divider = new BoxView()
            {
                Color = Color.Gray,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 5, 10, 5)
            };

            mainGrid.Children.Add(header,0,0);
            mainGrid.Children.Add(ChannelList,0, 1);

            Frame tableFrame = new Frame()
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 20, 0, 0),
                HasShadow = false,
                CornerRadius = 5,
                BackgroundColor = Color.Transparent,
                Content = mainGrid
            };



            ChannelList.ItemSelected  += (sender,e)=>
            {
                Console.WriteLine("Item Selected");
            };

            ChannelList.ItemTapped += async (sender,e)=>
            {
                Console.WriteLine("Item Tapped");
                // The cast requires every item in fullLocalTowerData to be a Tower; any other item
                // type throws here.
                Tower tappedTower = (Tower)e.Item;
                Console.WriteLine("User Selected " + tappedTower.channel);
                ((ListView)sender).SelectedItem = null;

                var singleConfigViewModel = new SPSingleChannelPage(tappedTower);
                await Navigation.PushAsync(singleConfigViewModel);

            };


            containerView.Content = tableFrame;

        }
    }
}
