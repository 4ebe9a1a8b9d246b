/*
 * Shows live channel-scan results as colored tower pins on a map or as a tappable tower list, and
 * turns changes in the tower count into the rate of an audio tone. The page's views are built
 * once, on its first appearance. On every appearance the page starts the scan view model's channel
 * scan and subscribes to its pin updates. On disappearing it unsubscribes and stops the scan. Each
 * pin update redraws the map and may adjust the tone rate. A segmented control toggles between the
 * map and the list, and tapping a list row opens a single-channel page for that tower.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvotra.CustomViews;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.ListViews;
using Dalvotra.CustomViews.MapViews;
using Dalvotra.CustomViews.QuickPoint;
using Dalvotra.Models.Audio;
using Dalvotra.Models.TowerData;
using Dalvotra.SmartWaveViewModels;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;

namespace Dalvotra.SmartWaveViews
{
    
    public partial class SWFineTunePage : QuickPointBasePage
    {

		/// <summary>
		/// The fields from instructionLabel through circularProgressBar and fineTuneListView stay
		/// null until InitView runs on the first OnAppearing. instructionLabel and instructionImage
		/// are never assigned here.
		/// </summary>
		private SizableFontLabel instructionLabel;
        private Image instructionImage;
        private SfSegmentedControl fineTuneSelector;
        private SPMapView mapView;
        private SfCircularProgressBar circularProgressBar;
        private SWFineTuneListView fineTuneListView;
        private SPViewTowersViewModel viewModel;
        private QuickPointScanViewModel scanViewModel;
        private bool mapInit = false;
        /// <summary>
        /// Baseline tower count used to measure change; null until the first pin update.
        /// </summary>
        private double? baseCount;
        /// <summary>
        /// Neutral tone rate. A change in tower count is added to this as a signed fraction of the
        /// baseline.
        /// </summary>
        private double baseRate = 1;

        public SWFineTunePage(QuickPointScanViewModel scanViewModel) : base(StatusStyle.FineTune, QuickPointBottomControlView.BottomControlStyle.NoNavMainButton)
        {
            this.scanViewModel = scanViewModel;
            this.viewModel = new SPViewTowersViewModel();
            InitializeComponent();

            // Index 1 ("Map View") is preselected below, which matches the map being the view
            // shown on top when the page first appears.
            List<string> segments = new List<string>(new string[] { "Summary", "Map View", "List View" });
            SelectionIndicatorSettings selectionIndicatorSettings = new SelectionIndicatorSettings();
            selectionIndicatorSettings.Color = DalvotraColors.DalvotraBlue();

            this.fineTuneSelector = new SfSegmentedControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ItemsSource = segments,
                VisibleSegmentsCount = 3,
                SelectedIndex = 1,
                CornerRadius = 10,
                SelectionIndicatorSettings = selectionIndicatorSettings
            };
            // The handler is wired before the map and list exist, because InitView creates them
            // only on the first OnAppearing.
            this.fineTuneSelector.SelectionChanged += FineTuneSelector_SelectionChanged;
        }

        /// <summary>
        /// Switches between the map and list by visibility, since both occupy the same grid rows.
        /// Index 0 ("Summary") has no case, so choosing it leaves whichever view was last shown.
        /// </summary>
        private void FineTuneSelector_SelectionChanged(object sender, Syncfusion.XForms.Buttons.SelectionChangedEventArgs e)
        {
            switch(fineTuneSelector.SelectedIndex)
            {
                case 1:
                    this.fineTuneListView.IsVisible = false;
                    this.mapView.IsVisible = true;
                    break;
                case 2:
                    this.fineTuneListView.IsVisible = true;
                    this.mapView.IsVisible = false;
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The mapInit flag keeps the layout from being built and added again each time the
            // page reappears, for example after returning from a pushed page.
            if (!mapInit)
            {
                InitView();
                mapInit = true;
            }

            scanViewModel.BeginChannelScan();
            // The subscription is made before pushCurrentData is called, so any pin update that
            // call raises reaches UpdateTowerPins.
            this.scanViewModel.OnUpdatedTowerPins += UpdateTowerPins;
            this.scanViewModel.pushCurrentData();
            // This is reassigned on every appearance because OnDisappearing clears it.
            fineTuneListView.ItemsSource = scanViewModel.localTowerData;

            setBoost(this.scanViewModel.getBoostStatus());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The handler is removed before the scan stops so the view model no longer calls into
            // a hidden page. OnAppearing adds the handler again, which keeps exactly one
            // subscription while the page is visible.
            this.scanViewModel.OnUpdatedTowerPins -= UpdateTowerPins;
            this.scanViewModel.StopChannelScan();
            fineTuneListView.ItemsSource = null;
        }

        /// <summary>
        /// The first call after the page is built, or any call while the baseline is zero, only records the tower count as the baseline;
        /// later calls set the tone rate from how far the count has moved from it. The baseline is
        /// never reset, so it outlives leaving and returning to the page.
        /// </summary>
        private void UpdateTowerPins(System.Collections.ObjectModel.ObservableCollection<Tower> towers)
        {
            if(baseCount == null || baseCount == 0)
            {
                this.baseCount = (double)(towers.Count());
            
            } else
            {
                // Fewer towers than the baseline raises the rate. For example, a baseline of 10
                // and 8 towers gives (10-8)/10 = 0.2, so the rate is 1.2. At most the fraction
                // reaches 1, so the rate is at most 2.
                if (this.baseCount > towers.Count() && this.baseCount != null)
                {                 
                    double? val = (((double)this.baseCount - (double)towers.Count()) / ((double)this.baseCount));
                    double? resultRate = (this.baseRate + val);

                    VariableRateAudioToneManager.Instance.UpdateRate((double)(resultRate));
                    
                }else if (this.baseCount < towers.Count && this.baseCount != null)
                {
                    // More towers than the baseline gives a negative fraction. A baseline of 10
                    // and 12 towers gives -0.2, so the rate is 0.8. With 25 towers the fraction is
                    // -1.5, so the rate is -0.5, which Math.Max clamps to 0. An unchanged count
                    // matches neither branch and leaves the rate as it was.
                    double? val = (((double)this.baseCount - (double)towers.Count()) / ((double)this.baseCount));
                    
                    double? resultRate = (this.baseRate + val);
                    VariableRateAudioToneManager.Instance.UpdateRate(Math.Max(0.0, (double)(resultRate)));

                }
            }

            // Pins are fully rebuilt from the latest collection on every update, whether or not
            // the rate changed.
            mapView.ClearPins();
            foreach (Tower tower in towers)
            {
                mapView.AddTower(tower);
            }
        }

        private void InitView()
        {
            // The map is centered on the origin of a fresh SPViewTowersViewModel. That view model
            // is otherwise used only for this position.
            Position mapPosition = new Position(viewModel.origin.Latitude, viewModel.origin.Longitude);
            this.mapView = new SPMapView(mapPosition, SPMapView.MapType.ColoredPin, false)
            {
                Margin = new Thickness(0, 0, 0, 20)
            };

            this.fineTuneListView = new SWFineTuneListView()
            {
                Margin = new Thickness(20, 5, 20, 0)
            };
            this.fineTuneListView.ItemsSource = scanViewModel.localTowerData;

            this.fineTuneSelector.Margin = new Thickness(0, 0, 20, 0);

            // The indeterminate spinner stays in the header for the page's lifetime. Nothing here
            // stops or hides it.
            this.circularProgressBar = new SfCircularProgressBar()
            {
                IsIndeterminate = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            ContentView contentView = new ContentView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };

            // The header row gives a quarter of its width to the spinner and three quarters to the
            // view selector.
            Grid headerGrid = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0,10,0,10),
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1.0, GridUnitType.Star)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(0.25, GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(0.75, GridUnitType.Star)
                    }
                }
            };

            // Five equal columns, one per column heading added below.
            Grid headerGridSolid = new Grid
            {
                Margin = new Thickness(0),
                ColumnSpacing = 0,
            };

            headerGridSolid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1.0, GridUnitType.Star)
            });
            headerGridSolid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.2, GridUnitType.Star)
            });
            headerGridSolid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.2, GridUnitType.Star)
            });
            headerGridSolid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.2, GridUnitType.Star)
            });
            headerGridSolid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.2, GridUnitType.Star)
            });
            headerGridSolid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.2, GridUnitType.Star)
            });

            HeaderLabel networkLabel = new HeaderLabel { Text = "Network" };
            HeaderLabel signalLabel = new HeaderLabel { Text = "Signal" };
            HeaderLabel channelLabel = new HeaderLabel { Text = "Channel" };
            HeaderLabel callSignLabel = new HeaderLabel { Text = "Call Sign" };
            HeaderLabel fineTuneLabel = new HeaderLabel { Text = "Fine Tune" };

            headerGridSolid.Children.Add(networkLabel, 0, 0);
            headerGridSolid.Children.Add(signalLabel, 1, 0);
            headerGridSolid.Children.Add(channelLabel, 2, 0);
            headerGridSolid.Children.Add(callSignLabel, 3, 0);
            headerGridSolid.Children.Add(fineTuneLabel, 4, 0);

            headerGrid.Children.Add(circularProgressBar, 0, 0);
            headerGrid.Children.Add(fineTuneSelector, 1, 0);

            // The outer grid has three rows: the header takes 15%, the column headings 5% and the
            // list 80% of the height.
            Grid gc = new Grid()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 5,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(0.15, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(0.05, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(0.8, GridUnitType.Star)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1.0, GridUnitType.Star)
                    }
                }
            };

            gc.Children.Add(headerGrid, 0, 0);
            gc.Children.Add(headerGridSolid, 0, 1);
            gc.Children.Add(fineTuneListView, 0, 2);
            // The map is placed in row 1 and spans rows 1 and 2, so it covers both the column
            // headings and the list. Because it is added after them, it draws on top of them while
            // visible.
            gc.Children.Add(mapView, 0, 1);
            Grid.SetRowSpan(mapView, 2);
            fineTuneListView.ItemTapped += FineTuneListView_ItemTapped;

            contentView.Content = gc;
            this.AddPageContent(contentView);
        }

        /// <summary>
        /// Each item is taken to be a Tower. The single-channel page is built from the tapped item.
        /// </summary>
        private void FineTuneListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Console.WriteLine($"User Selected Tower: {((Tower)e.Item).channel}");
            SWFineTuneSingleChannelPage swFineTunePage = new SWFineTuneSingleChannelPage((Tower)e.Item);
            this.Navigation.PushAsync(swFineTunePage);
        }

        /// <summary>
        /// Moves forward to a new setup page, leaving this page on the navigation stack. That
        /// page's OnDisappearing stops the scan.
        /// </summary>
        public override void NextButtonPressed()
        {
            base.NextButtonPressed();
            QuickPointSetupPage quickPointSetupPage = new QuickPointSetupPage();
            this.Navigation.PushAsync(quickPointSetupPage);
        }

        /// <summary>
        /// Both the back button and the map/list button simply pop this page.
        /// </summary>
        public override void BottomControlBackButtonPressed()
        {
            base.BottomControlBackButtonPressed();
            this.Navigation.PopAsync();
        }

        public override void SoundButtonPressed()
        {
            base.SoundButtonPressed();
            // Toggles on the static enabled flag, so the choice is shared with any other page
            // using the tone manager.
            if(VariableRateAudioToneManager.enabled)
            {
                VariableRateAudioToneManager.Instance.Disable();
            } else
            {
                VariableRateAudioToneManager.Instance.Enable();
            }
        }

        public override void PlayPauseButtonPressed()
        {
            base.PlayPauseButtonPressed();
        }

        public override void MapListButtonPressed()
        {
            base.MapListButtonPressed();
            this.Navigation.PopAsync();
        }
    }

    /// <summary>
    /// Column heading style: bold, centered text pinned to the bottom of its cell at 0.725 of the
    /// label's sizing factor.
    /// </summary>
    public class HeaderLabel : SizableFontLabel
    {
        public HeaderLabel()
        {
            HorizontalTextAlignment = TextAlignment.Center;
            VerticalTextAlignment = TextAlignment.End;
            VerticalOptions = LayoutOptions.End;
            FontSizeFactor = .725;
            FontAttributes = FontAttributes.Bold;
        }
    }
}
