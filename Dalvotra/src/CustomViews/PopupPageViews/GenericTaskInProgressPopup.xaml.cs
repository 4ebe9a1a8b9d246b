/*
 * Shows a modal popup with a title above an indeterminate circular spinner, used while some task
 * runs. The content is built in code each time the page appears and replaces the content of
 * `stack`. Dismissal is reported through OnPopupFinished, which is raised from OnDisappearing or
 * OnDisappearingAnimationEnd only while didHide is true. Callers therefore set didHide before the
 * popup is removed. Most overrides simply call the base implementation.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.ProgressBar;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.CustomViews.PopupPageViews {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericTaskInProgressPopup : Rg.Plugins.Popup.Pages.PopupPage {
        Frame container;
        View containedView { get; set; }
        /// <summary>
        /// Public flag that the owner sets before dismissing. Whichever disappearing callback sees
        /// it first raises OnPopupFinished and resets it, so one dismissal gives one event.
        /// </summary>
        public bool didHide = false;
        string title { get; set; }


        public event PopupFinished OnPopupFinished;

        /// <summary>
        /// The title is stored here but only read in InitView, once the page appears.
        /// </summary>
        public GenericTaskInProgressPopup(string title) {
            this.title = title;
            InitializeComponent();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // InitView runs on every appearance, so showing the same instance again rebuilds a
            // fresh label and spinner.
            InitView();
        }

        void InitView() {
            Label titleLabel = new Label {
                Text = title,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 25
            };

            // Row 0 is auto-sized to fit the title, and row 1 takes the remaining height for the
            // spinner.
            Grid innerGrid = new Grid {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions = {
                    new RowDefinition {Height = new GridLength(25, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnDefinitions = {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}}
            };

            var circularProgress = new SfCircularProgressBar {
                IsIndeterminate = true
            };

            // Children.Add takes the column and then the row, so placement comes from these
            // indexes and not from the order of adding.
            innerGrid.Children.Add(circularProgress, 0, 1);
            innerGrid.Children.Add(titleLabel, 0, 0);
            Frame container = new Frame {
                BackgroundColor = Color.White,
                Content = innerGrid,
                Margin = new Thickness(25),
                CornerRadius = 5
            };

            this.stack.BackgroundColor = Color.Transparent;
            this.stack.Content = container;
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
        }

        async void Hide() {
            // Removes this page from the popup stack with animation, which then runs the
            // disappearing callbacks below.
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            if (didHide) {
                OnPopupFinished?.Invoke();
                didHide = false;
            }
        }
        protected override void OnAppearingAnimationBegin() {
            base.OnAppearingAnimationBegin();
        }

        protected override void OnAppearingAnimationEnd() {
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin() {
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd() {
            base.OnDisappearingAnimationEnd();
            // This repeats the check in OnDisappearing. Clearing the flag keeps the later of the
            // two callbacks from raising the event a second time.
            if (didHide) {
                OnPopupFinished?.Invoke();
                didHide = false;
            }
            Console.WriteLine("Generic popup OnDisappearingAnimationENd");
        }

        protected override Task OnAppearingAnimationBeginAsync() {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override Task OnAppearingAnimationEndAsync() {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override Task OnDisappearingAnimationBeginAsync() {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override Task OnDisappearingAnimationEndAsync() {
            
            Console.WriteLine("Generic popup OnDisappearingAnimationENdAsync");
            return base.OnDisappearingAnimationEndAsync();
        }

        protected override bool OnBackButtonPressed() {
            return base.OnBackButtonPressed();
        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked() {
            return base.OnBackgroundClicked();
        }
    }
}
