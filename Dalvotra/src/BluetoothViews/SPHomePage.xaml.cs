/*
 * Builds the main menu page: a header with a scan control above a grid of eight image buttons,
 * each opening another page or an external app. InitView rebuilds the whole grid into myScrollView
 * on appearing and whenever the integer page size changes, creating a new header each time. The
 * view model is set up on appearing and torn down on disappearing, and its channel-count event
 * pushes tower data into whichever header is current. Each button's ClassId holds its index into
 * buttonImageStrings, which ButtonPressAsync parses to pick a destination.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfChart.XForms;
using Dalvotra.BluetoothViews;
using Dalvotra.CustomViews;

using System.Threading.Tasks;
using Dalvotra.Utility;
using Syncfusion.SfGauge.XForms;
using Dalvotra.ViewModels;
using Dalvotra.CustomViews.HeaderViews;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;


namespace Dalvotra.BluetoothViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SPHomePage : WGStandardPage
    {
        private bool setupComplete = false;
        /// <summary>
        /// Size that last triggered a rebuild; both start at 0, so the first allocation with a
        /// nonzero size always rebuilds.
        /// </summary>
        private double lastWidth;
        private double lastHeight;

        private SPHomePageViewModel viewModel;

        public SPHomePage() : base(true, "SLMPro", true, "SLMPro")
        {
            InitializeComponent();
            // Repeated in OnAppearing, which runs on every return to this page, not just after
            // construction.
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            viewModel = new SPHomePageViewModel();
        }

        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            UpdateMenuMessage message = new UpdateMenuMessage();
            message.message = "update";

            // Tells MessagingCenter subscribers of the "UpdateMenuMessage" key to refresh; the
            // send is dispatched to the main thread before the base menu handling runs.
            Device.BeginInvokeOnMainThread(() => {
                MessagingCenter.Send<UpdateMenuMessage>(message, "UpdateMenuMessage");
            });
            base.MenuTap_TappedAsync(sender, e);
        }

        private SPHomePageHeaderView header;

        protected override void OnAppearing()
        {
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            base.OnAppearing();
            // InitView runs before viewModel.Setup so that the header field is already set when
            // the channel-count handler, which dereferences it, can first run.
            InitView();

            viewModel.Setup();
            // The handler reads the header field when it fires, so after a resize rebuild the
            // newest header receives the tower data.
            viewModel.OnUpdatedChannelCount += (count) => {
                System.Console.WriteLine("SPHomePage update displayed channels");
                header.UpdateChannelData(viewModel.localTowerData);
            };

        }

        protected override void OnDisappearing()
        {
            // Pairs with viewModel.Setup in OnAppearing.
            viewModel.Teardown();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Sizes are compared as truncated ints, so 375.4 to 375.9 causes no rebuild, while
            // 375.9 to 376.1 does.
            if ((int)lastWidth != (int)width || (int)lastHeight != (int)height)
            {
                lastHeight = height;
                lastWidth = width;

                InitView();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            UpdateMenuMessage message = new UpdateMenuMessage();
            message.message = "update";

            Device.BeginInvokeOnMainThread(() =>
            {
                MessagingCenter.Send<UpdateMenuMessage>(message, "UpdateMenuMessage");
            });
            return base.OnBackButtonPressed();
        }

        private void InitView()
        {
            // Width is -1 until the page has been laid out; clamping to 0 gives zero-height rows
            // instead of negative ones.
            var pageWidth = Math.Max(this.Width, 0);

            List<ImageButton> buttonImages = new List<ImageButton>();
            foreach (var image in buttonImageStrings)
            {
                var button = new ImageButton
                {
                    Source = ImageSource.FromResource("Dalvotra.images." + image)
                };
                button.Aspect = Aspect.AspectFill;
                button.HorizontalOptions = LayoutOptions.Center;
                button.VerticalOptions = LayoutOptions.Start;

                buttonImages.Add(button);
            }

            // Row heights scale with the page width: at 400 they are 200 for the header, 40 for
            // the separator and 120 for each of the three button rows.
            Grid view = new Grid
            {
                Padding = new Thickness( 20, 20, 20, 20 ),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(pageWidth * 0.5, GridUnitType.Absolute) },        //0
                    new RowDefinition { Height = new GridLength(pageWidth * 0.1, GridUnitType.Absolute) },        //1
                    new RowDefinition { Height = new GridLength(pageWidth * 0.3 - 0, GridUnitType.Absolute) },        //2
                    new RowDefinition { Height = new GridLength(pageWidth * 0.3 - 0, GridUnitType.Absolute) },        //3
                    new RowDefinition { Height = new GridLength(pageWidth * 0.3 - 0, GridUnitType.Absolute) },        //4
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                },
                ColumnSpacing = 15
            };

            BoxView backgroundView = new BoxView() //tableView View
            {
                BackgroundColor = Color.Blue,
            };

            Grid resultsView = new Grid //results View
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0f,
                RowSpacing = 0f,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                }
            };


			var myColors = new List<Color>();
			myColors.Add(Color.White);
			myColors.Add(Color.Blue);
			myColors.Add(Color.Yellow);
			myColors.Add(Color.Brown);
			myColors.Add(Color.Black);
			myColors.Add(Color.Pink);
			myColors.Add(Color.Purple);

            Label resultTitle = new Label
            {
                Text = "Signal Level Meter Pro",
                FontSize = 13
            };
            resultsView.Children.Add(resultTitle, 1, 0);
            Grid.SetColumnSpan(resultTitle, 2);


            Label resultsViewTitle = new Label
            {
                Text = "Available Channels: 10",
                FontSize = 13
            };
            resultsView.Children.Add(resultsViewTitle, 1, 1);
            Grid.SetColumnSpan(resultsViewTitle, 2);

            Label towerLabel = new Label
            {
                Text = "Antenna, Online, Quad Cities 2",
                FontSize = 13
            };
            resultsView.Children.Add(towerLabel, 1, 7);
            Grid.SetColumnSpan(towerLabel, 2);

            Button leftButton = new Button
            {
                Text = "Start Channel Scan",
                Margin = new Thickness(5),
                BackgroundColor = Color.Green,
                TextColor = Color.White
            };

            resultsView.Children.Add(leftButton, 1, 5);
            Grid.SetRowSpan(leftButton, 2);
            Grid.SetColumnSpan(leftButton, 2);

            BoxView leftContainerView = new BoxView() //These views are on top of table view
            {
                BackgroundColor = Color.AntiqueWhite
            };

            resultsView.Children.Add(leftContainerView, 0, 0);
            Grid.SetColumnSpan(leftContainerView, 1);
            Grid.SetRowSpan(leftContainerView, 8);

            ImageButton scanButton = new ImageButton
            {
                Source = ImageSource.FromResource("Dalvotra.images.AddAntennaButton.png"),
            };

            scanButton.Aspect = Aspect.Fill;
            scanButton.HorizontalOptions = LayoutOptions.Center;
            scanButton.VerticalOptions = LayoutOptions.Start;

            BoxView separatorView = new BoxView() //These views are on top of table view
            {
                HeightRequest = 3,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };

            view.Children.Add(separatorView, 0, 1);
            Grid.SetColumnSpan(separatorView, 3);

            // A new header is created on every rebuild, and its scan event starts a scan in the
            // view model through Header_OnScanButtonPressed.
            header = new SPHomePageHeaderView();
            header.HorizontalOptions = LayoutOptions.FillAndExpand;
            header.VerticalOptions = LayoutOptions.Center;

            header.OnScanButtonPressed += Header_OnScanButtonPressed;

            view.Children.Add(header, 0, 0);
            Grid.SetColumnSpan(header, 3);


            // Buttons are placed column by column: ids 0 to 2 fill column 0 in rows 2 to 4, ids 3
            // to 5 fill column 1, and ids 6 and 7 fill column 2.
            var currentId = 0;
            for (int column = 0; column < 3; column++)
            {
                for (int row = 2; row < 5; row++)
                {
                    // Skipping column 2, row 4 leaves exactly eight cells, one for each entry of
                    // buttonImageStrings; without the skip the ninth cell would index past the
                    // list.
                    if(!(column == 2 && row == 4))
                    {
                        // The index is stored as text so ButtonPressAsync can recover it from the
                        // sender alone.
                        buttonImages[currentId].ClassId = currentId.ToString();
                        buttonImages[currentId].Clicked += (sender, e) => {
                            ButtonPressAsync((ImageButton)sender);

                        };
                        view.Children.Add(buttonImages[currentId], column, row);

                        currentId++;
                    }
                }
            }

            // Replacing the scroll view's content discards the previous grid and its header.
            myScrollView.Content = view;
        }

        private void Header_OnScanButtonPressed()
        {
            viewModel.PerformScan();
        }

        /// <summary>
        /// Maps a pressed button to its destination through the index in ClassId. int.Parse relies
        /// on InitView having set a numeric ClassId.
        /// </summary>
        public async Task ButtonPressAsync(ImageButton button)
        {
            UIHelper.ButtonClick(button);
            Console.WriteLine("Button Pressed with Index: " + button.ClassId);

            Page page = new Page();
            var isHDTV = false;
            // The case numbers follow the order of buttonImageStrings: 0 is settings, 4 is quick
            // compare, 7 is spectrum analyzer.
            switch (int.Parse(button.ClassId))
            {
                case 0:
                    page = new SPSettingsPage();
                    break;
                case 1:
                    page = new Support(false, true, new ConnectInformation(), false);
                    break;
                case 2:
                    page = new SPAboutPage();
                    break;
                case 3:
                    page = new SPViewTowersPage();
                    break;
                case 4:
                    page = new SPQuickCompareTabController();
                    break;
                case 5:
                    // The HDTV tower finder opens an external app instead of a page, so no page is
                    // assigned here.
                    isHDTV = true;
                    break;
                case 6:
                    page = new SPScanResultsPage();
                    break;
                case 7:
                    page = new SPSpectrumAnalyzerPage();
                    break;
                case 8:

                    break;
            }

            // Navigation and app launching are dispatched to the main thread.
            Device.BeginInvokeOnMainThread(async () => {
                if (isHDTV)
                {
                    // Both platforms use the same deep link but different store links for the
                    // fallback.
                    if(Device.RuntimePlatform.Equals("iOS"))
                    {
                        LaunchDeepLink("wc-hdtv-tower-finder://welcome", "https://store.example/ios/hdtv-tower-finder");
                    }
                    else
                    {
                        LaunchDeepLink("wc-hdtv-tower-finder://welcome", "https://store.example/android/hdtv-tower-finder");
                    }
                }
                else
                {
                    await Navigation.PushAsync(page);
                }
            });
        }

        /// <summary>
        /// Tries to open another app through its deep link and falls back to its store page. On iOS
        /// the ILaunchAPP dependency service reports whether the launch succeeded; on other
        /// platforms the deep link is opened directly and any failure surfaces as an exception.
        /// </summary>
        public async void LaunchDeepLink(string deepLink, string appstorelink)
        {

            try
            {
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    var appurl = deepLink;
                    // The service call runs on a worker thread through Task.Run; a false result
                    // sends the user to the store link on the main thread.
                    var launch = await Task.Run<bool>(() => DependencyService.Get<ILaunchAPP>().LaunchApp(appurl));

                    if (!launch)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            Device.OpenUri(new Uri(appstorelink));
                        });
                    }
                }
                else
                {
                    Device.OpenUri(new Uri(deepLink));
                }


            }
            catch (Exception)
            {
                // Any exception from the launch attempt falls back to the store link; if that also
                // throws, the exception is swallowed and the method returns.
                try
                {
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            Device.OpenUri(new Uri(appstorelink));
                        });
                    }
                    else
                    {
                        Device.OpenUri(new Uri(appstorelink));
                    }
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Appends default column and row definitions, which size as one star each; counts of zero
        /// or less add nothing.
        /// </summary>
        public void AddColumnsRowsTo(Grid grid, int numColums, int numRows)
        {

            for (int i = 0; i < numColums; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (int i = 0; i < numRows; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }

        }

        /// <summary>
        /// Array order defines each button's index and thus its case in ButtonPressAsync; its eight
        /// entries match the eight grid cells InitView fills.
        /// </summary>
        public static readonly string[] buttonImageStrings = new string[]
        {
            "SettingsButton.png", "SupportButton.png", "AboutButton.png",
            "ViewTowersButton.png", "QuickCompareButton.png", "HDTVTowerFinderButton.png",
            "ScanResultsButton.png", "SpectrumAnalyzerButton.png",
        };
    }
}
