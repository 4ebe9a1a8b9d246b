/*
 * Each time it appears, this page builds a three-row layout in code (a spinning activity
 * indicator, a "Status" heading with a replaceable status label under it, and an underlined
 * "Having trouble?" label), resets the status bar progress to zero and passes the layout to the
 * base page's AddPageContent. The constructor locks the device to portrait and creates the view
 * model. Pressing the stow button moves on by pushing a new TravSearchSetupSearchPage.
 */
using Dalvotra.CustomViews.Components;
using Dalvotra.ViewModels;
using CarouselView.FormsPlugin.Abstractions;
using Dalvotra.Models;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Dalvotra.Views;
using Dalvotra.Utility;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravSearchSetupStartPage : TravSearchSetupBasePage
    {
        TravSearchSetupStartViewModel viewModel;

        /// <summary>
        /// Stays null until the page first appears; every appearance assigns a new label here, so a
        /// reference taken before that points at a label no longer shown.
        /// </summary>
        public SizableFontLabel StatusTextFromIDU;

        public TravSearchSetupStartPage() : base(false, true, false)
        {
            InitializeComponent();

            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            viewModel = new TravSearchSetupStartViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // InitView runs on every appearance, not once in the constructor, so coming back to
            // this page rebuilds the whole layout and replaces StatusTextFromIDU.
            InitView();
        }


        void InitView()
        {
            ActivityIndicator buffer = new ActivityIndicator
            {
                Color = DalvotraColors.DalvotraBlue(),
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 10)
            };

            StackLayout statusBuffer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = {
                            new SizableFontLabel { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(10, 0, 10, 0), MaxLines=3, FontSizeFactor=1.0, Text="Status"},
                            (StatusTextFromIDU = new SizableFontLabel { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(10, 0, 10, 0), MaxLines=3, FontSizeFactor=1.25, Text="Status Text from IDU goes here"}),
                        }
            };

            SizableFontLabel troubleLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = DalvotraColors.DalvotraBlue(),
                TextDecorations = TextDecorations.Underline,
                MaxLines = 3,
                FontSizeFactor = 1.0,
                Text = "Having trouble?"
            };


            Grid dishAnimation = new Grid
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                RowDefinitions = {
                            new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star)},
                            new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star)},
                            new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star)}
                        },
                ColumnDefinitions = {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                        }
            };

            // Add takes column then row, so the three views stack top to bottom in the single
            // column.
            dishAnimation.Children.Add(buffer, 0, 0);
            dishAnimation.Children.Add(statusBuffer, 0, 1);
            dishAnimation.Children.Add(troubleLabel, 0, 2);

            ContentView cv = new ContentView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            cv.Content = dishAnimation;

            // Progress is reset to 0 on each appearance before the new content is added.
            travWifiSearchStatusBar.UpdateStatusProgress(0);
            AddPageContent(cv);
        }

        public override void SearchButtonPressed()
        {
            base.SearchButtonPressed();

        }

        public override void StowButtonPressed()
        {
            base.StowButtonPressed();

            // A fresh search page is created on each press and pushed onto the navigation stack
            // without awaiting the push.
            TravSearchSetupSearchPage nextPage = new TravSearchSetupSearchPage();
            Navigation.PushAsync(nextPage);
        }
    }
}
