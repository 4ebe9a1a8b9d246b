/*
 * Shows a caller-supplied view as a popup, wrapped in a rounded frame in the centre cell of a
 * square grid. That grid replaces the Content of the XAML element named stack. The layout is built
 * in OnAppearing, each time the page appears, from the page's current Width and Height. Touches on
 * the background pass through to the page below.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Dalvotra.CustomViews.MapViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.CustomViews.PopupPageViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpectrumConfigPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        Frame container;
        View containedView { get; set; }
        string title { get; set; }
        public SpectrumConfigPopup(ContentView containedView, string title)
        {
            this.containedView = containedView;
            this.title = title;
            InitializeComponent();
            // With BackgroundInputTransparent set, taps outside the popup's content reach the page
            // underneath.
            BackgroundInputTransparent = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            InitView();
        }

        void InitView()
        {
            // Font size scales with page height: a page 800 units tall gives 20.
            Label Titel = new Label
            {
                Text = title,
                HorizontalTextAlignment = TextAlignment.Center,

                FontSize = this.Height * 0.025

            };

            // Height is set to the page width, so the grid is square. If it spans a 400-wide page,
            // columns are 80/240/80 and rows 40/320/40, leaving a 240 × 320 centre cell for the
            // content.
            Grid g = new Grid
            {
                HeightRequest = this.Width,
                BackgroundColor = Color.Transparent,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(.1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(.8, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(.1, GridUnitType.Star)}
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star)}
                }
            };

            TapGestureRecognizer tap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            tap.Tapped += (sender, e) =>
            {
                Console.WriteLine("New Tap Recieved");
                this.Hide();
            };

            // A new Frame is made on every appearance, each taking the same containedView as its
            // content.
            Frame content = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(5),
                CornerRadius = 8,
                Content = containedView
            };

            g.Children.Add(content, 1, 1);

            // Replacing stack.Content on each appearance drops the grid built on the previous one.
            stack.Content = g;
        }

        /// <summary>
        /// Like the other overrides below, this only calls the base implementation, so the popup
        /// library's default behaviour applies.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Removes this page from the popup stack with animation; being async void, any error is
        /// not returned to a caller.
        /// </summary>
        async void Hide()
        {
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        protected override Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }
    }
}
