/*
 * Shows a Savable view inside a popup with a title and Save and Cancel buttons. The constructor
 * only stores the view and title, and the controls are filled, coloured and wired in InitView once
 * the page appears, which places the view inside ContainerStack. Save calls the view's own Save
 * and leaves the popup open. Cancel removes the popup from the popup stack only when the shared
 * canClose flag allows it. The remaining overrides just pass through to the base popup page.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.CustomViews.PopupPageViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsContainerPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Static, so one value gates Cancel for every instance of this popup at once; it starts as
        /// true.
        /// </summary>
        public static bool canClose { get; set; } = true;
        Savable containedView { get; set; }
        string title { get; set; }

        public SettingsContainerPopup(Savable containedView, string title)
        {
            this.containedView = containedView;
            this.title = title;
            InitializeComponent();

            // Keeps taps on the dimmed background from reaching the page underneath.
            BackgroundInputTransparent = false;

            HasSystemPadding = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitView();
        }

        void InitView()
        {
            // Runs from OnAppearing rather than the constructor, after InitializeComponent has
            // created the named controls.
            SFLTitle.Text = title;

            BtnCancel.BackgroundColor = DalvotraColors.DalvotraBlue();

            BtnSave.BackgroundColor = DalvotraColors.DalvotraBlue();

            BtnCancel.Clicked += CancelButton_Clicked;

            BtnSave.Clicked += SaveButton_Clicked;

            // Index 1 puts the view right after the first existing child, so ContainerStack must
            // already hold at least one child or the insert throws.
            ContainerStack.Children.Insert(1, containedView);
        }

        async void SaveButton_Clicked(object sender, System.EventArgs e)
        {
            // Only saves; the popup stays open afterwards.
            containedView.Save();
        }

        void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            if (canClose)
            {
                Hide();
            }
        }

        async void Hide()
        {
            // Removes this specific instance from the popup navigation stack.
            await PopupNavigation.Instance.RemovePageAsync(this);
        }

        #region "inherited methods from base class"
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

        protected override System.Threading.Tasks.Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override System.Threading.Tasks.Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }

        protected override System.Threading.Tasks.Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override System.Threading.Tasks.Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        // ### Method for handling the 'Back Button' action
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        // ### Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }
        #endregion
    }
}
