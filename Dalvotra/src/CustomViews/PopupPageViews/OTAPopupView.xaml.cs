/*
 * Shows a popup for an over-the-air update with a status title, a circular progress bar, and Start
 * Update and Cancel buttons. InitView builds the controls each time the page appears. After that,
 * the owner drives the view through UpdateDownloadPercent, UpdateStatusText and Ready, and listens
 * on the OnStartUpdatePressed and OnCancelPressed delegates. Button presses only invoke those
 * delegates; the popup does not close itself on either. The remaining overrides just defer to the
 * Rg PopupPage base behavior.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.XForms.ProgressBar;

using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;

namespace Dalvotra.CustomViews.PopupPageViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTAPopupView : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// These fields are null until InitView runs, so the public update methods must only be
        /// called after the page has appeared; each appearance replaces them with new controls.
        /// </summary>
        private SfCircularProgressBar circularProgressBar;
        private Button startUpdateButton;
        private SizableFontLabel label;

        // Callbacks
        public delegate void CancelPressed();
        /// <summary>
        /// These are public delegate fields: assigning one replaces any earlier subscriber, and a
        /// null field means the press does nothing.
        /// </summary>
        public CancelPressed OnCancelPressed;
        public delegate void StartUpdatePressed();
        public StartUpdatePressed OnStartUpdatePressed;

        /*-- Constructors --*/
        public OTAPopupView()
        {
            InitializeComponent();
        }
        /*-- Overrides --*/
        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitView();
        }

        /// <summary>
        /// Sets the bar's progress directly from percent; only exactly 100 also changes the title,
        /// so 99 leaves it unchanged and 100 sets it to the completion text.
        /// </summary>
        public void UpdateDownloadPercent(int percent)
        {
            this.circularProgressBar.Progress = percent;
            if(percent == 100)
            {
                UpdateStatusText("Update Completed");
            }
        }
        /// <summary>
        /// Sets the start button visible; like the other public methods it relies on InitView
        /// having run.
        /// </summary>
        public void Ready()
        {
            startUpdateButton.IsVisible = true;
        }
        public void UpdateStatusText(string status)
        {
            label.Text = status;
        }

        /*-- Initializers --*/
        private void InitView()
        {
            label = new SizableFontLabel { Text = "Udpate Available" };
            label.FontSizeFactor = 1.5;
            label.HorizontalTextAlignment = TextAlignment.Center;

            Grid grid = new Grid { 
                BackgroundColor = Color.Transparent
            };
            // Rows split the height 0.2 : 0.6 : 0.2 for title, progress bar and buttons; a grid
            // 500 units tall gives 100, 300 and 100.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.6, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            // Two equal columns let the buttons sit side by side in the last row, while the title
            // and the bar span both.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Instantiation: Classes under Grid
            this.label.FontSize = this.Height * 0.025;

            startUpdateButton = new Button { 
                Text = "Start Update", 
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                TextColor = Color.White,
                Margin = new Thickness(0, 10, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            startUpdateButton.Clicked += StartUpdateButton_Clicked;
            Button cancelButton = new Button { 
                Text = "Cancel", 
                BackgroundColor = DalvotraColors.DalvotraBlue(), 
                TextColor = Color.White,
                Margin = new Thickness(0, 10, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            cancelButton.Clicked += CancelUpdateButton_Clicked;

            // With IsIndeterminate false, the bar shows the value set through Progress instead of
            // a continuous animation.
            circularProgressBar = new SfCircularProgressBar { IsIndeterminate = false };
            circularProgressBar.IsVisible = true;

            // Add to Grid
            grid.Children.Add(circularProgressBar, 0, 1);
            Grid.SetColumnSpan(circularProgressBar, 2);

            grid.Children.Add(label, 0, 0);
            Grid.SetColumnSpan(label, 2);

            grid.Children.Add(startUpdateButton, 0, 2);
            grid.Children.Add(cancelButton, 1, 2);

            // The white frame is the visible card; stack itself is made transparent so only the
            // card stands out over the page behind.
            Frame frame = new Frame { 
                BackgroundColor = Color.White,
                Content = grid, 
                CornerRadius = 5,
            };
            this.stack.BackgroundColor = Color.Transparent;
            this.stack.Content = frame;
        }

        /*-- Callbacks --*/
        private void CancelUpdateButton_Clicked(object sender, EventArgs e)
        {
            // The null check keeps a press harmless when no owner has assigned the callback.
            if(OnCancelPressed != null)
            {
                OnCancelPressed();
            }
        }
        private void StartUpdateButton_Clicked(object sender, EventArgs e)
        {
            if (OnStartUpdatePressed != null)
            {
                OnStartUpdatePressed();
            }
        }
        /// <summary>
        /// This override and the ones that follow only call the base implementation, so size
        /// handling, animations, back-button and background-tap results are those of PopupPage.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /*-- Controls --*/
        async void Hide()
        {
            // Close Popup Window
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        /*-- PopupPage Overriding --*/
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
