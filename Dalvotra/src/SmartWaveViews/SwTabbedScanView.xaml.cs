/*
 * Drives a SmartWave scan page that shows scanned towers three ways: a summary bucket view, a map
 * and a fine-tune list. The three views are stacked in one grid and switched by a segmented
 * selector whose index maps onto PageMode. OnAppearing builds the views once, starts the channel
 * scan and subscribes to tower updates. OnDisappearing undoes each of these, so repeat visits do
 * not attach the handlers twice. Tower updates redraw map pins and set the audio tone rate from
 * the change in tower count, while a shared ButtonClicked flag keeps taps on next, help and list
 * items from firing twice.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Dalvotra.Models.Dalvotra;
using Dalvotra.Models.Dalvotra.Enums;
using Dalvotra.ViewModels;
using Dalvotra.SmartWaveViewModels;
using Dalvotra.Utility;
using Dalvotra.CustomViews.QuickPoint;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dalvotra.Messages;
using Dalvotra.Models.TowerData;
using Dalvotra.CustomViews.MapViews;
using Dalvotra.CustomViews.ListViews;
using System.Linq;
using System;
using Dalvotra.SmartWaveViews.CompanionViews;
using System.Threading.Tasks;
using Syncfusion.XForms.Buttons;
using Dalvotra.Models.Audio;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Dalvotra.SmartWaveViews
{
    public partial class SWTabbedScanView : QuickPointBasePage
    {
        /// <summary>
        /// Member order must match the selector's items, "Summary", "Map View" and "List View",
        /// because FineTuneSelector_SelectionChanged compares the selector's SelectedIndex with
        /// these values cast to int.
        /// </summary>
        enum PageMode
        {
            BucketView,
            MapView,
            ListView
        }

        /// <summary>
        /// Debounce flag shared by the tap handlers. Each handler acts only while it is false and
        /// then sets it; it returns to false only when ClickButtonAgain runs from a one-second
        /// timer. The back and menu handlers pop the page without scheduling that reset.
        /// </summary>
        private bool ButtonClicked { get; set; }

        private PageMode pageMode;
        private SfSegmentedControl fineTuneSelector;
        private TimedProgressView circularProgressBar;

        private SPViewTowersViewModel viewModel;
        private QuickPointScanViewModel scanViewModel;

        private VariableRateAudioToneManager audioPlayer;
        private SWFineTuneListView fineTuneListView;

        private BucketView bucketView;
        /// <summary>
        /// Makes OnAppearing build the views only on the first appearance.
        /// </summary>
        private bool mapInit = false;
        /// <summary>
        /// True between OnAppearing and OnDisappearing, so an origin that arrives while the page is
        /// hidden does not rebind the list or start the progress bar.
        /// </summary>
        private bool isShown = false;

        /// <summary>
        /// Tower last tapped in the list, scrolled back into view when the page appears again after
        /// the single-channel page is popped.
        /// </summary>
        private object scrollItem;

        private SPMapView mapView;
        /// <summary>
        /// Tone rate used as the baseline, to which UpdateTowerPins adds the relative change in
        /// tower count.
        /// </summary>
        private double baseRate = 1;
        private Grid rowLabels;

        /// <summary>
        /// Tower count from the previous update; null until the first update arrives.
        /// </summary>
        private double? baseCount = null;

        public SWTabbedScanView() : base(StatusStyle.Normal, QuickPointBottomControlView.BottomControlStyle.NavNoMapListButton)
        {
            InitializeComponent();
            ButtonClicked = false;
            // Lets updateNextButton show the board-issue popup when data never arrives.
            canDisplayBoardIssue = true;
            scanViewModel = new QuickPointScanViewModel();
            viewModel = new SPViewTowersViewModel();

            List<string> fineTuneOptions = new List<string> { "Summary", "Map View", "List View" };

            SelectionIndicatorSettings selectionIndicatorSettings = new SelectionIndicatorSettings();
            selectionIndicatorSettings.Color = DalvotraColors.DalvotraBlue();

            fineTuneSelector = new SfSegmentedControl();
            fineTuneSelector.HorizontalOptions = LayoutOptions.CenterAndExpand;
            fineTuneSelector.VerticalOptions = LayoutOptions.Start;
            fineTuneSelector.ItemsSource = fineTuneOptions;
            fineTuneSelector.VisibleSegmentsCount = 3;
            fineTuneSelector.SelectedIndex = 0;
            fineTuneSelector.CornerRadius = 10;
            fineTuneSelector.SelectionIndicatorSettings = selectionIndicatorSettings;
            fineTuneSelector.SelectionChanged += FineTuneSelector_SelectionChanged;

            // When the view model reports an origin, the views are rebuilt so the map, which needs
            // that origin, can be added.
            viewModel.OnOriginSet += ViewModel_OnOriginSet;
        }

        /// <summary>
        /// Polls scanViewModel.dataAcquired every 500 ms for up to 60 passes, about 30 seconds, and
        /// changes the next button once data is seen. After a timeout on a SmartWave that reports
        /// no model number, it shows a power-cycle popup, still changes the next button and reports
        /// the failure to the server. Callers do not await it.
        /// </summary>
        public async void updateNextButton()
        {
            bool dataAcquired = false;
            int timeelapsed = 0;
            while(dataAcquired == false && timeelapsed<60)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(500));
                dataAcquired = scanViewModel.dataAcquired;
                if (dataAcquired)
                {
                    bottomControlStack.changeNextButton();
                }
                timeelapsed++;
            }
            if(dataAcquired == false && timeelapsed >= 60 && canDisplayBoardIssue)
            {
                // The board-issue report only applies to a SmartWave; any other selected device
                // type ends here silently.
                if (App.deviceManager.selectedDalvotraDevice.Type != DalvotraDevice.SmartWave) { return; }
                SmartWave readyDevice = (SmartWave)App.deviceManager.selectedDalvotraDevice;
                // A returned model number is taken as a sign the board responds, so the popup and
                // report are skipped.
                if(readyDevice.GetModelNumber() != null) { return; }

                PopupPage popup = new PopupPage(true);
                popup.SetLabels("An issue has been encountered.", "Remove power from the antenna and then restore power to the antenna and reconnect.", false);

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
                bottomControlStack.changeNextButton();

                try
                {
                    ErrorData errorData = new ErrorData
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Board not returning data"
                    };

                    await Task.Run(() =>
                    {
                        // The serial number has its null characters removed and is trimmed and
                        // upper-cased before being sent with the phone's maker and model; any
                        // exception from the report is swallowed by the catch below.
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), readyDevice.GetSerialNumber().Replace("\0", string.Empty).Trim().ToUpper());
                    });
                }
                catch
                {
                    //do nothing
                }
            }

        }

        /// <summary>
        /// Builds the same selector as the parameterless constructor but uses the boost-button
        /// bottom style. It does not assign ButtonClicked or canDisplayBoardIssue, so the
        /// auto-property keeps its default of false and canDisplayBoardIssue keeps whatever the
        /// base gives it.
        /// </summary>
        public SWTabbedScanView(bool hasBoost) : base(StatusStyle.Normal, QuickPointBottomControlView.BottomControlStyle.NavBoostButton)
        {
            InitializeComponent();

            scanViewModel = new QuickPointScanViewModel();
            viewModel = new SPViewTowersViewModel();

            List<string> fineTuneOptions = new List<string> { "Summary", "Map View", "List View" };

            SelectionIndicatorSettings selectionIndicatorSettings = new SelectionIndicatorSettings();
            selectionIndicatorSettings.Color = DalvotraColors.DalvotraBlue();

            fineTuneSelector = new SfSegmentedControl();
            fineTuneSelector.HorizontalOptions = LayoutOptions.CenterAndExpand;
            fineTuneSelector.VerticalOptions = LayoutOptions.Start;
            fineTuneSelector.ItemsSource = fineTuneOptions;
            fineTuneSelector.VisibleSegmentsCount = 3;
            fineTuneSelector.SelectedIndex = 0;
            fineTuneSelector.CornerRadius = 10;
            fineTuneSelector.SelectionIndicatorSettings = selectionIndicatorSettings;
            fineTuneSelector.SelectionChanged += FineTuneSelector_SelectionChanged;

            viewModel.OnOriginSet += ViewModel_OnOriginSet;
        }

        /// <summary>
        /// Runs when the view model sets an origin. InitView makes a new fineTuneListView and
        /// progress bar, so when the page is visible the list must be rebound to the tower data and
        /// the progress bar restarted if scanning is on.
        /// </summary>
        void ViewModel_OnOriginSet(Location origin)
        {
            InitView();
            if (isShown)
            {
                fineTuneListView.ItemsSource = scanViewModel.localTowerData;
                if (SmartWave.scanEnabled)
                {
                    circularProgressBar.Start();
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            isShown = true;
            // Each subscription and scan start here is matched by an unsubscribe or stop in
            // OnDisappearing.
            ObserveDisconnects();
            MessagingCenter.Subscribe<FineTuneButtonTappedMessage>(this, typeof(FineTuneButtonTappedMessage).ToString(), OnFineTuneButtonClicked);

            if (!mapInit)
            {
                InitView();
                mapInit = true;
            }

            scanViewModel.UsedNewData(); //force update for bucket view and listview (other views bind to their own thing)
            scanViewModel.BeginChannelScan();
            // The handler is attached before pushCurrentData, so any pin update raised from that
            // call reaches this page.
            scanViewModel.OnUpdatedTowerPins += UpdateTowerPins;
            scanViewModel.pushCurrentData();
            fineTuneListView.ItemsSource = scanViewModel.localTowerData;
            quickPointStatusBar.UpdateStatusProgress(2);
            if (VariableRateAudioToneManager.enabled)
            {
                VariableRateAudioToneManager.Instance.Enable();
            }
            // Not awaited; the polling runs on while the rest of this method continues.
            updateNextButton();
            if (scrollItem != null)
            {
                // Brings the tower chosen before navigating to the single-channel page back into
                // view.
                fineTuneListView.ScrollTo(scrollItem, ScrollToPosition.MakeVisible, false);
            } //finetuning a single channel is handled by the countdown timeout that occurs there, let's not start that timeout just because we're rendering this page.
            if (SmartWave.scanEnabled)
            {
                circularProgressBar.Start();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            isShown = false;
            IgnoreDisconnects();
            MessagingCenter.Unsubscribe<FineTuneButtonTappedMessage>(this, typeof(FineTuneButtonTappedMessage).ToString());
            scanViewModel.OnUpdatedTowerPins -= UpdateTowerPins;
            scanViewModel.StopChannelScan();
            // Must run after the scan is stopped; OnAppearing rebinds the list to
            // scanViewModel.localTowerData.
            fineTuneListView.ItemsSource = null; //don't want bad states to throw any bound exceptions we don't know about
        }

        /// <summary>
        /// Receives each tower update, adjusts the tone rate from the change in count and redraws
        /// every map pin. When the count is unchanged, or the baseline is null or zero, the rate is
        /// left alone and the count only sets the baseline.
        /// </summary>
        private void UpdateTowerPins(ObservableCollection<Tower> towers)
        {
            if (baseCount == null || baseCount == 0)
            {
                baseCount = towers.Count();
            }
            else if (baseCount > towers.Count())
            {
                // Fewer towers raise the rate. With a baseline of 10 and 8 towers now, the rate is
                // 1 + (10 - 8) / 10 = 1.2, and 8 becomes the new baseline.
                double? ratePercentage = baseRate + ((baseCount - towers.Count()) / baseCount);
                VariableRateAudioToneManager.Instance.UpdateRate((double)ratePercentage); //Using the rate from the baseline to the percentage gained from the baseline.
                baseCount = towers.Count();
            }
            else if (baseCount < towers.Count)
            {
                // The same formula lowers the rate when towers are gained. With a baseline of 10
                // and 12 towers, the rate is 1 + (10 - 12) / 10 = 0.8.
                double? ratePercentage = baseRate + ((baseCount - towers.Count()) / baseCount);
                VariableRateAudioToneManager.Instance.UpdateRate((double)ratePercentage); //Using the rate from the baseline to the percentage gained from the baseline.
                baseCount = towers.Count();
            }
            // mapView stays null until an origin exists, so pins are skipped until the map has
            // been created.
            mapView?.ClearPins();
            foreach (Tower tower in towers)
            {
                mapView?.AddTower(tower);
            }
        }

        /// <summary>
        /// Builds the page content: a top row holding the progress bar and selector, a middle area
        /// where the list, map and bucket view overlap, and a help button at the bottom. Each call
        /// makes new child views and hands them to AddPageContent.
        /// </summary>
        public void InitView()
        {
            bucketView = new BucketView(scanViewModel)
            {
                Padding = new Thickness(0, 10, 0, 5)
            };

            if (viewModel.origin != null)
            {
                Position origin = new Position(viewModel.origin.Latitude, viewModel.origin.Longitude);
                mapView = new SPMapView(origin, SPMapView.MapType.ColoredPin, true)
                {
                    Margin = new Thickness(0, 10, 0, 5)
                };
            }

            circularProgressBar = new TimedProgressView(6)
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            Grid polarityAndRangeSelector = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 10, 0 | 0, 10),
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(0.25, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(0.75, GridUnitType.Star)}
                },
            };
            fineTuneSelector.Margin = new Thickness(0, 0, 10, 0);
            circularProgressBar.Margin = new Thickness(10, 0, 0, 0);
            polarityAndRangeSelector.Children.Add(circularProgressBar, 0, 0);
            
            polarityAndRangeSelector.Children.Add(fineTuneSelector, 1, 0);

            // Row heights 0.15, 0.075, 0.825 and 0.05 are star weights, so they share the height
            // in those proportions: the selector row, the column labels row, the list row and the
            // help button row.
            Grid ContentGrid = new Grid
            {
                Padding = new Thickness(0, 10, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(0.15, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.075, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.825, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.05, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            ContentGrid.Children.Add(polarityAndRangeSelector, 0, 0);

            // Header row with five equal columns, holding the list headings. It is shown only in
            // list mode.
            rowLabels = new Grid
            {
                Padding = new Thickness(0, 10, 0, 0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
            {
                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
            },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(0.2, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(0.2, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(0.2, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(0.2, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(0.2, GridUnitType.Star)},
                }
            };

            HeaderLabel networkLabel = new HeaderLabel
            {
                Text = "Network",
            };

            HeaderLabel signalLabel = new HeaderLabel
            {
                Text = "Signal",
            };

            HeaderLabel channelLabel = new HeaderLabel
            {
                Text = "Channel",
            };

            HeaderLabel callSignLabel = new HeaderLabel
            {
                Text = "Call Sign",
            };
            HeaderLabel fineTuneButtonLabel = new HeaderLabel
            {
                Text = "Fine Tune",
            };


            rowLabels.Children.Add(networkLabel, 0, 0);
            rowLabels.Children.Add(signalLabel, 1, 0);
            rowLabels.Children.Add(channelLabel, 2, 0);
            rowLabels.Children.Add(callSignLabel, 3, 0);
            rowLabels.Children.Add(fineTuneButtonLabel, 4, 0);

            fineTuneListView = new SWFineTuneListView
            {
                Margin = new Thickness(20, 5, 20, 5)
            };

            fineTuneListView.ItemTapped += FineTuneListView_ItemTapped;

            ContentGrid.Children.Add(rowLabels, 0, 1);
            ContentGrid.Children.Add(fineTuneListView, 0, 2);

            // Children added later are drawn over earlier ones in the same cells. The map and
            // bucket view each span rows 1 and 2, covering the labels and list; the selector
            // handler decides which one is visible.
            if (viewModel.origin != null)
            {
                ContentGrid.Children.Add(mapView, 0, 1);
                Grid.SetRowSpan(mapView, 2);
            } //Add mapView only when an origin is available, since the map needs it to be created.

            ContentGrid.Children.Add(bucketView, 0, 1);
            Grid.SetRowSpan(bucketView, 2);

            Button help = new Button
            {
                Text = "Having Trouble?",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };


            help.Clicked += HelpButton_Clicked;

            ContentGrid.Children.Add(help, 0, 3);
            ContentView view = new ContentView
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Content = ContentGrid
            };

            AddPageContent(view);
            // When scanning is off, the bottom control is put into its scan state.
            if(SmartWave.scanEnabled == false)
            {
                bottomControlStack.setScan();
            }
        }

        /// <summary>
        /// Shows the tips once per tap and blocks further taps for one second, until
        /// ClickButtonAgain clears the flag.
        /// </summary>
        private void HelpButton_Clicked(object sender, EventArgs e)
        {
            if (ButtonClicked == false)
            {
                ButtonClicked = true;
                ShowTips();
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Shows exactly one of bucket view, map or list, with the column labels only in list mode.
        /// Map visibility is skipped while no origin has created the map.
        /// </summary>
        void FineTuneSelector_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            switch (fineTuneSelector.SelectedIndex)
            {
                case ((int)PageMode.BucketView):
                    fineTuneListView.IsVisible = false;
                    if (mapView != null) { mapView.IsVisible = false; }
                    bucketView.IsVisible = true;
                    rowLabels.IsVisible = false;
                    break;
                case ((int)PageMode.MapView):
                    fineTuneListView.IsVisible = false;
                    if (mapView != null) { mapView.IsVisible = true; }
                    bucketView.IsVisible = false;
                    rowLabels.IsVisible = false;
                    break;
                case ((int)PageMode.ListView):
                    rowLabels.IsVisible = true;
                    fineTuneListView.IsVisible = true;
                    if (mapView != null) { mapView.IsVisible = false; }
                    bucketView.IsVisible = false;
                    break; ;
            }
        }

        /// <summary>
        /// Turns scanning on, stops the channel scan, waits 500 ms, then chooses which success page
        /// to push. With a boost function, that choice follows the boost status the device reports;
        /// otherwise a no-boost success page is pushed. The debounce flag is released one second
        /// after the push.
        /// </summary>
        public async override void NextButtonPressed()
        {
            if (ButtonClicked == false)
            {
                ButtonClicked = true;
                base.NextButtonPressed();
                SmartWave.scanEnabled = true;
                scanViewModel.StopChannelScan();
                await Task.Delay(TimeSpan.FromMilliseconds(500));

                if (hasBoostFunction)
                {
                    // "N/A" is a sentinel reset before the request so the loop below waits for a
                    // fresh answer rather than a stale one, and keeps one that comes at once.
                    scanViewModel.boostEnabled = "N/A";
                    scanViewModel.GoGetStatus();
                    string boostStatus = scanViewModel.boostEnabled;
                    int timeelapsed = 0;
                    // Polls once a second. On the sixth pass timeelapsed exceeds 5 and the status
                    // is forced to "false", so the wait is capped at about six seconds, after
                    // which the page treats boost as off.
                    while (boostStatus.Equals("N/A"))
                    {
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        boostStatus = scanViewModel.boostEnabled;
                        timeelapsed++;
                        if (timeelapsed > 5)
                        {
                            boostStatus = "false";
                        }
                    }
                    // The reported status is compared without regard to case, so "True" also
                    // counts as on.
                    if (boostStatus.Equals("true", StringComparison.OrdinalIgnoreCase))
                    {
                        QuickPointSuccessPage successPage = new QuickPointSuccessPage(QuickPointBottomControlView.BottomControlStyle.NavBoostButton, true);
                        await Navigation.PushAsync(successPage);
                        Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
                    }
                    else
                    {
                        QuickPointSuccessPage successPage = new QuickPointSuccessPage(QuickPointBottomControlView.BottomControlStyle.NavBoostButton, false);
                        await Navigation.PushAsync(successPage);
                        Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
                    }
                }
                else
                {
                    QuickPointSuccessPage successPage = new QuickPointSuccessPage(QuickPointBottomControlView.BottomControlStyle.NavNoBoostButton, false);
                    await Navigation.PushAsync(successPage);
                    Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
                }
            }
        }

        public override void BottomControlBackButtonPressed()
        {
            if (ButtonClicked == false)
            {
                ButtonClicked = true;
                base.BottomControlBackButtonPressed();
                Navigation.PopAsync();
            }
        }

        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (ButtonClicked == false)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Stops the scan, waits five seconds, disables boost, waits another five seconds and then
        /// asks for the status again, about ten seconds in total. It has no debounce, so repeated
        /// taps start overlapping sequences.
        /// </summary>
        public override async void BoostButtonPressed()
        {
            base.BoostButtonPressed();
            scanViewModel.StopChannelScan();
            await Task.Delay(TimeSpan.FromSeconds(5));

            scanViewModel.disableBoost();

            await Task.Delay(TimeSpan.FromSeconds(5));
            scanViewModel.GoGetStatus();
        }

        /// <summary>
        /// After the base handler runs, the progress bar follows SmartWave.scanEnabled, running
        /// while scanning is on and stopped otherwise.
        /// </summary>
        public override void PlayPauseButtonPressed()
        {
            base.PlayPauseButtonPressed();
            if (SmartWave.scanEnabled)
            {
                circularProgressBar.Start();
            }
            else
            {
                circularProgressBar.Stop();
            }
        }

        /// <summary>
        /// Toggles the tone from the static enabled flag: disables it when on, enables it when off.
        /// </summary>
        public override void SoundButtonPressed()
        {
            base.SoundButtonPressed();
            if (VariableRateAudioToneManager.enabled)
            {
                VariableRateAudioToneManager.Instance.Disable();
            }
            else
            {
                VariableRateAudioToneManager.Instance.Enable();
            }
        }

        /// <summary>
        /// Opens the single-channel fine-tune page for a tapped row, switching the view model to
        /// cached data first. The tapped item is cast to Tower, so the list must hold Tower items.
        /// It is remembered in scrollItem for the scroll in OnAppearing.
        /// </summary>
        void FineTuneListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (ButtonClicked == false)
            {
                ButtonClicked = true;
                Console.WriteLine("User Selected Tower: " + ((Tower)e.Item).channel);
                scanViewModel.UseChachedData();
                scrollItem = e.Item;
                SWFineTuneSingleChannelPage fineTuneSingleChannelPage = new SWFineTuneSingleChannelPage((Tower)e.Item);
                Navigation.PushAsync(fineTuneSingleChannelPage);
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Handles the fine-tune button inside a list row, delivered through MessagingCenter while
        /// the page is shown. Unlike a row tap it is not debounced and does not set scrollItem.
        /// </summary>
        private void OnFineTuneButtonClicked(FineTuneButtonTappedMessage fineTuneButtonTappedMessage)
        {
            scanViewModel.UseChachedData();
            SWFineTuneSingleChannelPage fineTuneSingleChannelPage = new SWFineTuneSingleChannelPage(fineTuneButtonTappedMessage.Tower);
            Navigation.PushAsync(fineTuneSingleChannelPage);
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the hardware back press was handled, so the default
        /// back action never runs. The page pops itself only when no other tap is in progress.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (ButtonClicked == false)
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

        /// <summary>
        /// Timer callback that releases the debounce flag. Returning false stops Device.StartTimer
        /// from running it again.
        /// </summary>
        bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }
    } //end class
}
