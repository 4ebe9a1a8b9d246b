/*
 * A confirmation popup that removes one authorized user's registration. The constructor builds the
 * prompt, button grid and result views in code and adds them to the XAML-declared stack. The
 * Remove handler hides the prompt, shows a spinner and runs DeleteUserRegistration on a background
 * thread, then shows a success or error message with a Continue button. Cancel and Continue share
 * one close handler, which raises OnUpdateScreen only after a successful delete and then pops the
 * popup. The ButtonClicked flag is shared by both handlers so that taps made while an action is
 * running are ignored.
 */
using System;
using Dalvotra.Interfaces;
using Dalvotra.Models;
using Dalvotra.Utility;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rollbar;
using System.Threading.Tasks;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAuthorizedUserPopup : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// Re-entry guard shared by the Remove and close handlers: while true, both handlers ignore
        /// clicks.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Gets or sets the theme image path.
        /// </summary>
        /// <value>The image path.</value>
        public string imagePath { get; set; }
        /// <summary>
        /// Registration to delete, set once by the constructor; only its identifier is sent to the
        /// service.
        /// </summary>
        public RedactedUserRegistrations RedactedUser { get; set; }

        public delegate void UpdateScreen();
        /// <summary>
        /// Raised by the close handler, and only when updateScreen is true, so a subscriber can
        /// refresh after a real removal.
        /// </summary>
        public event UpdateScreen OnUpdateScreen;
        /// <summary>
        /// Set to true only when the delete call reports success.
        /// </summary>
        public bool updateScreen { get; set; }


        /// <summary>
        /// Initializes a new instance of the<see cref="T:Dalvotra.Views.DeleteAuthorizedUserPopup"/> class.
        /// </summary>
        public DeleteAuthorizedUserPopup(RedactedUserRegistrations userRegistrations)
		{
			InitializeComponent();
            
            RedactedUser = userRegistrations;

			imagePath = "Dalvotra.images.";

			ButtonClicked = false;
            updateScreen = false;

            title.TextColor = Color.FromHex("#565656");

			Label ForgetLabel = new Label
			{
				Text = "You are about to remove this user from being able to access this product? Are you sure you want to remove this user?",
				Margin = new Thickness(5),
				FontSize = App.fontSize

            };				
            
			Button RemoveButton = new Button
			{
				Text = "Remove",
				BackgroundColor = Color.FromHex("#008bce"),
				Margin = new Thickness(0, 0, 0, 10),
				TextColor = Color.White,
				FontSize = App.fontSize
			};

			Button CancelButton = new Button
			{
				Text = "Cancel",
				BackgroundColor = Color.FromHex("#008bce"),
				Margin = new Thickness(0, 0, 0, 10),
                FontSize = App.fontSize,
                TextColor = Color.White
			};
			// Cancel and Continue share one handler, so closing behaves the same whether or not a
			// delete ran.
			CancelButton.Clicked += CloseButton_Clicked;

			Button ContinueButton = new Button
			{
				Text = "Continue",
				BackgroundColor = Color.FromHex("#008bce"),
				Margin = new Thickness(0, 0, 0, 10),
				TextColor = Color.White,
				FontSize = App.fontSize
			};
            ContinueButton.Clicked += CloseButton_Clicked;

			// No column definitions are added, so placing Remove in column 1 makes a second
			// column, with Cancel on the left and Remove on the right.
			Grid buttongrid = new Grid();
			buttongrid.Padding = new Thickness(20, 10, 20, 0);
			buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			buttongrid.Children.Add(RemoveButton, 1, 0);
			buttongrid.Children.Add(CancelButton, 0, 0);

			Label WaitingLabel = new Label
			{
				Text = "Removing the user...",
				TextColor = Color.FromHex("#565656"),
				FontSize = App.fontSize,
				HorizontalOptions = LayoutOptions.Center
			};

			ActivityIndicator activityIndicator = new ActivityIndicator
			{
				IsRunning = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Color = DalvotraColors.DalvotraBlue(),
				IsEnabled = true
			};

			Label SuccessLabel = new Label
			{
				Text = "The selected user's access has been revoked.",    
                TextColor = Color.FromHex("#565656"),
                FontSize = App.fontSize,
				HorizontalOptions = LayoutOptions.Center
			};

			Label ErrorLabel = new Label
			{
				Text = "There was an issue removing the user. Please try again later.",
				TextColor = Color.FromHex("#565656"),
                FontSize = App.fontSize,
				HorizontalOptions = LayoutOptions.Center
			};

            // Only the prompt and buttons start visible; the waiting, success and error views are
            // added later by the Remove handler.
            stack.Children.Add(ForgetLabel);
            stack.Children.Add(buttongrid);

            RemoveButton.Clicked += async (sender, e) =>
            {
                try
                {
                    // Guards against a second tap starting a second delete while the first is
                    // still running.
                    if (!ButtonClicked)
                    {
                        // Remove the user
                        ButtonClicked = true;

                        // The prompt and buttons are hidden rather than removed, so the new views
                        // are added below them in the stack.
                        ForgetLabel.IsVisible = false;
                        buttongrid.IsVisible = false;
                        stack.Children.Add(WaitingLabel);
                        stack.Children.Add(activityIndicator);

                        // The service call runs via Task.Run so the UI thread can keep animating
                        // the spinner while it waits.
                        DeleteAuthorizedResponse deleteResponse = await Task.Run(() =>
                        {
                            return DependencyService.Get<IUserRegistrations>().DeleteUserRegistration(RedactedUser.identifier);
                        });

                        if (deleteResponse.isSuccessful)
                        {
                            updateScreen = true;

                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;

                            stack.Children.Add(SuccessLabel);
                            stack.Children.Add(ContinueButton);
                        }
                        else
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;

                            // The literal "Exception thrown" is replaced with a connection hint,
                            // compared ignoring case; any other failure message from the service
                            // is shown as is.
                            if (deleteResponse.message.Equals("Exception thrown", StringComparison.OrdinalIgnoreCase))
                            {
                                ErrorLabel.Text = "There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again";
                            }
                            else
                            {
                                ErrorLabel.Text = deleteResponse.message;
                            }

                            stack.Children.Add(ErrorLabel);
                            stack.Children.Add(ContinueButton);
                        }


                        // The callback returns false, so it runs once: about one second later the
                        // guard clears. Until then the Continue button, already on screen, ignores
                        // taps.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                }
                catch(Exception ex)
                {
                    // Every exception from the delete flow is logged to Rollbar, whether or not it
                    // is shown to the user.
                    RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                    // The generic error popup appears only when App.displayErrorMSG is set;
                    // otherwise the failure is only logged.
                    if (App.displayErrorMSG == true)
                    {
                        Console.WriteLine(ex.ToString());
                        PopupPage popupPage = new PopupPage(true);
                        popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                    }

                    // The guard is cleared here as well, so Remove and Cancel work again about one
                    // second after a failure.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            };
		}
        
		/// <summary>
        /// closes the popup when the cancel or continue button is clicked 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void CloseButton_Clicked(System.Object sender, EventArgs e)
		{
            // Blocks a second close while the first PopAsync is running. The flag is not cleared
            // here, because the popup is closing.
            if (!ButtonClicked)
            {
                ButtonClicked = true;

                if (updateScreen)
                {
                    // The callback runs before the popup is removed, so the screen underneath can
                    // refresh while the popup closes.
                    OnUpdateScreen?.Invoke();
                }

                try
                {
                    // Any exception from PopAsync is caught and ignored, so a failed close does
                    // not escape this async void handler.
                    await PopupNavigation.Instance.PopAsync();
                }
                catch { }

            }
			
        }
    }
}
