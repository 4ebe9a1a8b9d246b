using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    /// <summary>
    /// Popup class that is the stow popup for TRAV
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravStowPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Shared guard for every button: once any button has been handled, later taps are ignored,
        /// so the popup is popped at most once and StartStow runs at most once.
        /// </summary>
        public bool ButtonClicked { get; set; }

        /// <summary>
        /// constructor that takes a TravHomePage that it will call methods on the view model for in button clicked events.
        /// A default value of false is used for finishedStowing, which is used for the getstowstatus page to determine if 
        /// the status of the stow progres is complete. 
        /// </summary>
        /// <param name="page">Reference to TravHomePage</param>
        /// <param name="finishedStowing">Used from GetStowStatus to tell determine if stow is finished</param>
        public TravStowPopup(TravHomePage page, bool finishedStowing = false)
        {
            // Builds the "stack" layout declared in XAML. Background taps are disabled there, so
            // only these buttons close the popup.
            InitializeComponent();

            var StowLabel = new Label
            {
                Text = "Are you sure you want to stow your antenna?",
                Margin = new Thickness(5),
                FontSize = App.fontSize,
            };

            var buttonStow = new Button
            {
                Text = "Stow",
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0,0,0,10),
                TextColor = Color.White,
                FontSize = App.fontSize,
            };

            var buttonCancel = new Button
            {
                Text = "Cancel",
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
                FontSize = App.fontSize,
                TextColor = Color.White,
            };
            
            buttonCancel.Clicked += ClosePopupClicked;

            var StowopLabel = new Label
            {
                Text = "Is the antenna in the stowed position?",
                Margin = new Thickness(5),
                FontSize = App.fontSize,
            };

            var buttonOp = new Button
            {
                Text = "Yes",
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0,0,0,10),
                TextColor = Color.White,
                FontSize = App.fontSize,
            };

            // Only a row is declared. Placing children at columns 0 and 1 adds the columns
            // implicitly, with Cancel on the left and Stow on the right.
            var buttongrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(50) } },
                Padding = new Thickness(20, 10, 20, 0)
            };

            buttongrid.Children.Add(buttonStow, 1 , 0);
            buttongrid.Children.Add(buttonCancel, 0 , 0);

            var WaitingLabel = new Label
            {
                Text = "Stowing the antenna...",
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = App.fontSize,
            };

            var activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true
            };
        
            // With finishedStowing the popup asks only for confirmation, and its "Yes" button just
            // closes it. Otherwise it offers Stow or Cancel.
            if (finishedStowing)
            {
                stack.Children.Add(StowopLabel);
                stack.Children.Add(buttonOp);
            
            }
            else
            {
                stack.Children.Add(StowLabel);
                stack.Children.Add(buttongrid);
            }
            
            buttonOp.Clicked += ClosePopupClicked;
            
            
            // Stowing replaces the question and buttons with a waiting label and spinner inside
            // the same popup, instead of opening another page.
            buttonStow.Clicked += async (sender, e) =>
            {
                // Checked and set before the first await so that a quick second tap cannot start a
                // second stow.
                if (ButtonClicked) return;
                ButtonClicked = true;
                stack.Children.Remove(StowLabel);
                stack.Children.Remove(buttongrid);
                stack.Children.Add(WaitingLabel);
                stack.Children.Add(activityIndicator);
                
                
                // The stow is started without being awaited. The popup then stays up for a fixed 2
                // seconds of progress display, whatever the stow's outcome.
                page.viewModel.StartStow();
                await Task.Delay(TimeSpan.FromSeconds(2));
                
                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                catch 
                {
                    /*
                     * The popup gets removed before this method can be called.
                     * Don't actually have to do anything, but will crash if exception is left unhandled
                     */
                }
            };

            // Local async void handler shared by Cancel and Yes. Exceptions from PopAsync are
            // caught here because an async void method would otherwise let them escape.
            async void ClosePopupClicked(object sender, EventArgs e)
            {
                if (ButtonClicked) return;
                ButtonClicked = true;
                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                catch
                {
                    // The popup may already be removed; nothing to do.
                }
            }
        }    
    }
    
}
