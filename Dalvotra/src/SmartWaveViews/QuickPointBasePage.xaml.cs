/*
 * Acts as the base page for QuickPoint screens, laying out a status bar, subclass content and a
 * row of bottom controls in a proportional grid. The layout depends on the status style and
 * bottom-control style given to the constructor. OnAppearing creates the status bar and then
 * builds the grid, and AddPageContent rebuilds it with new middle content. Each build creates a
 * fresh bottom control and routes its button events to the empty virtual handlers that subclasses
 * override. The static display name is read when the base constructor runs, so it must be set
 * before a page is created.
 */
using System;
using Plugin.DeviceOrientation;
using Rg.Plugins.Popup.Services;
using Dalvotra.CustomViews.QuickPoint;
using Dalvotra.Models.Audio;
using Dalvotra.SmartWaveViews.CompanionViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.SmartWaveViews
{
    public partial class QuickPointBasePage : WGStandardPage
    {

        /// <summary>
        /// Passed to the base constructor; while it keeps this exact value, the title label stays
        /// hidden.
        /// </summary>
        public static string _displayName = "Display Name";
        public static bool hasBoostFunction = false;
        public static string titanTVMethod = "USEGPS";

        public static ImageSource displayImage;
        private bool fineTunePage;
        StatusStyle statusStyle;
        Grid pageGrid;
        ContentView pageSpecificContent;
        public QuickPointStatusBar quickPointStatusBar;
        public QuickPointBottomControlView bottomControlStack;
        /// <summary>
        /// Default only; the constructor always overwrites it with its argument.
        /// </summary>
        QuickPointBottomControlView.BottomControlStyle bottomControlStyle = QuickPointBottomControlView.BottomControlStyle.NavNoMapListButton;
        public static bool canDisplayBoardIssue = false;

        public QuickPointBasePage(StatusStyle style, QuickPointBottomControlView.BottomControlStyle bottomControlStyle) : base(true, _displayName, false, "SLMPro")
        {
            statusStyle = style;
            this.bottomControlStyle = bottomControlStyle;
            InitializeComponent();
            // titleLabel comes from the XAML, so this check has to follow InitializeComponent.
            if (_displayName.Equals("Display Name")) {
                titleLabel.IsVisible = false;
            }

        }

        /// <summary>
        /// bottomControlStack is created in InitView, so this works only after the page has
        /// appeared or content has been added.
        /// </summary>
        public void setBoost(bool enabled) {
            this.bottomControlStack.setScanState(enabled);
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();
            // Portrait is locked again on every appearance.
            CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait);
            this.BackgroundImage = null;
            this.BackgroundColor = Color.White;


            // Only the FineTune style gets a status bar built with true; every other style passes
            // false.
            if (statusStyle == StatusStyle.FineTune)
            {
                quickPointStatusBar = new QuickPointStatusBar(true);
            }
            else
            {
                quickPointStatusBar = new QuickPointStatusBar(false);
            }
            // Must run after the status bar exists, because InitView sets its margin and places it
            // in the grid.
            InitView();
        }


        private void InitView()
        {
            quickPointStatusBar.Margin = new Thickness(0);
            quickPointStatusBar.Padding = new Thickness(10, 0, 10, 0);

            // A new control is created on every build, and its sound state is taken from the
            // shared audio manager flag.
            bottomControlStack = new QuickPointBottomControlView(bottomControlStyle);

            bottomControlStack.setSound(VariableRateAudioToneManager.enabled);
            switch (statusStyle)
            {
                case StatusStyle.Normal:
                    // Normal style without bottom controls uses two rows (25% status, 75%
                    // content); the break skips the three-row layout, so the bottom control is
                    // built but never placed.
                    if (bottomControlStyle == QuickPointBottomControlView.BottomControlStyle.None)
                    {

                        pageGrid = new Grid()
                        {

                            RowDefinitions =
                            {
                    new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star) }
                            },
                            ColumnDefinitions =
                            {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                            },

                        };
                        pageGrid.ColumnSpacing = 10;
                        pageGrid.RowSpacing = 0;
                        pageGrid.Padding = new Thickness(0);
                        pageGrid.Margin = new Thickness(0);
                        pageGrid.Children.Add(quickPointStatusBar, 0, 0);


                        // pageSpecificContent stays null until AddPageContent sets it, and the
                        // content row is left empty until then.
                        if (pageSpecificContent != null)
                        {
                            pageGrid.Children.Add(pageSpecificContent, 0, 1);
                        }

                        break;
                    }

                    // Rows take 25%, 65% and 10%: on an 800-unit-high page with zero row spacing,
                    // that is 200, 520 and 80.
                    pageGrid = new Grid()
                    {

                        RowDefinitions =
                        {
                    new RowDefinition { Height = new GridLength(0.25, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.65, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) }
                        },
                        ColumnDefinitions =
                        {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },

                    };
                    pageGrid.ColumnSpacing = 10;
                    pageGrid.RowSpacing = 0;
                    pageGrid.Padding = new Thickness(0);
                    pageGrid.Margin = new Thickness(0);
                    pageGrid.Children.Add(quickPointStatusBar, 0, 0);


                    if (pageSpecificContent != null)
                    {
                        pageGrid.Children.Add(pageSpecificContent, 0, 1);
                    }
                    pageGrid.Children.Add(bottomControlStack, 0, 2);
                    break;

                case StatusStyle.FineTune:
                    // FineTune shrinks the status row to 8% so the content row gets 82%.
                    pageGrid = new Grid()
                    {

                        RowDefinitions =
                        {
                    new RowDefinition { Height = new GridLength(0.08, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.82, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) }
                        },
                        ColumnDefinitions =
                        {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },

                    };
                    pageGrid.ColumnSpacing = 10;
                    pageGrid.RowSpacing = 0;
                    pageGrid.Padding = new Thickness(0);
                    pageGrid.Margin = new Thickness(0);
                    pageGrid.Children.Add(quickPointStatusBar, 0, 0);

                    if (pageSpecificContent != null)
                    {
                        pageGrid.Children.Add(pageSpecificContent, 0, 1);
                    }
                    pageGrid.Children.Add(bottomControlStack, 0, 2);
                    break;

                case StatusStyle.None:
                    // With no status style the status bar is not added; row 0 keeps 2.5% as a
                    // blank top gap.
                    pageGrid = new Grid()
                    {

                        RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(0.025, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(0.875, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },

                    };
                    pageGrid.ColumnSpacing = 10;
                    pageGrid.RowSpacing = 0;
                    pageGrid.Padding = new Thickness(0);
                    pageGrid.Margin = new Thickness(0);

                    if (pageSpecificContent != null)
                    {
                        pageGrid.Children.Add(pageSpecificContent, 0, 1);
                    }
                    pageGrid.Children.Add(bottomControlStack, 0, 2);
                    break;
            }

            // containerView comes from the XAML; setting its Content replaces any grid from an
            // earlier build.
            containerView.Margin = new Thickness(0);
            containerView.Padding = new Thickness(0);
            containerView.Content = pageGrid;
            // Handlers attach to the control just created, so each control instance gets each
            // handler once.
            bottomControlStack.OnNextButtonPress += NextButtonPressed;
            bottomControlStack.OnBackButtonPress += BottomControlBackButtonPressed;
            bottomControlStack.OnSoundButtonPress += SoundButtonPressed;
            bottomControlStack.OnPlayPauseButtonPress += PlayPauseButtonPressed;
            bottomControlStack.OnMapListButtonPress += MapListButtonPressed;
            bottomControlStack.OnBoostButtonPress += BoostButtonPressed;

            
        }

        /// <summary>
        /// Pushes the info popup with animation through BeginInvokeOnMainThread, so the push runs
        /// on the UI thread whichever thread calls this.
        /// </summary>
        public void ShowTips() {
            SmartWaveLocationSettingsView smartWaveLocationSettingsView = new SmartWaveLocationSettingsView(false);
            smartWaveLocationSettingsView.HeightRequest = this.Width;
            smartWaveLocationSettingsView.VerticalOptions = LayoutOptions.Center;
            Device.BeginInvokeOnMainThread(() => {
                PopupNavigation.Instance.PushAsync(new Dalvotra.CustomViews.PopupPageViews.InfoPopupPage(), true);
            });
        }

        /// <summary>
        /// The button hooks do nothing here; subclasses override the ones their bottom-control
        /// style uses.
        /// </summary>
        public async virtual void BoostButtonPressed()
        {
        }

        public virtual void NextButtonPressed() { 
        }

        public virtual void BottomControlBackButtonPressed() { 
        }

        public virtual void SoundButtonPressed()
        {
        }

        public virtual void PlayPauseButtonPressed()
        {
        }

        public virtual void MapListButtonPressed() {
        }


        /// <summary>
        /// The content is kept for later rebuilds in OnAppearing. InitView uses
        /// quickPointStatusBar, which is first created by OnAppearing.
        /// </summary>
        public void AddPageContent(ContentView content) {
            this.pageSpecificContent = content;
            InitView();
        }
    }
}
