/*
 * Shows a popup registration form that collects a name, email, phone and a password entered twice.
 * It checks them locally and passes the filled RegisterUser to the IRegisterUser service that
 * DependencyService resolves. It then shows either a success message with a continue button or the
 * first error the server returned. The constructor builds the grid and wires three button handlers
 * that share the ButtonClicked flag as a guard against repeated taps. OnSizeAllocated scales fonts
 * with the page width, and failures are logged to Rollbar and, when App.displayErrorMSG is set,
 * printed and shown in an error popup.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rollbar;

namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegisterPage : Rg.Plugins.Popup.Pages.PopupPage
	{
		public bool preventBackButton{ get; set; }
		public String imagePath{ get; set; }
		/// <summary>
		/// One instance is created in the constructor and reused for every attempt; each field that
		/// passes its check overwrites its value, and the object is only sent when every check
		/// passes.
		/// </summary>
		public RegisterUser registerUser { get; set; }
		/// <summary>
		/// Tap guard shared by all three buttons: while it is true, their handlers do nothing.
		/// </summary>
		public bool ButtonClicked { get; set; }


		public RegisterPage()
		{
			// Any failure during setup is logged and optionally shown, so it is not thrown out of
			// the constructor.
			try
			{
				InitializeComponent();



                imagePath = "Dalvotra.images.";
                ButtonClicked = false;
                registerUser = new RegisterUser();

                // Star widths are relative, so with these three columns alone a grid 300 units
                // wide splits into 90, 15 and 195.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.05, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.65, GridUnitType.Star) });

                // Five fixed rows of 100 units each, 500 units in total.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });

                AcceptButton.Clicked += async (sender, e) => {
                    try
                    {
                        // Repeated taps are ignored until the one-second timer at the end of the
                        // normal path or of the catch clears the flag.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            // Each failing check sets this false and overwrites the error text, so
                            // only the last failing check's message is shown; a name of "Bob" with
                            // an empty phone shows the phone message.
                            Boolean CC = true;
                            
                            if (NameEntry.Text != null && NameEntry.Text.Length >= 5)
                            {
                                registerUser.name = NameEntry.Text;
                            }
                            else
                            {
                                WifiSourceError.Text = "Name is required and must be at least 5 characters";
                                CC = false;
                            }

                            if (EmailEntry.Text != null && EmailEntry.Text.Length > 3 && EmailEntry.Text.Contains("@") && EmailEntry.Text.Contains("."))
                            {
                                string s = EmailEntry.Text.Replace(" ", "");
                                EmailEntry.Text = s;
                                registerUser.email = EmailEntry.Text;
                            }
                            else
                            {
                                WifiSourceError.Text = "A valid email address is required";
                                CC = false;
                            }



                            // Phone length must be 7 to 15 inclusive; the characters themselves
                            // are not checked.
                            if (PhoneEntry.Text != null && PhoneEntry.Text.Length >= 7 && PhoneEntry.Text.Length <= 15)
                            {
                                registerUser.phone = PhoneEntry.Text;
                            }
                            else
                            {
                                WifiSourceError.Text = "A valid phone number is required";
                                CC = false;
                            }



                            // Only emptiness is checked here; the password is stored later, and
                            // only if it matches the confirmation.
                            if (PasswordEntry.Text != null && PasswordEntry.Text.Length > 0)
                            {
                            }
                            else
                            {
                                WifiSourceError.Text = "A valid password must be entered";
                                CC = false;
                            }

                            if (ConfirmPasswordEntry.Text != null && ConfirmPasswordEntry.Text.Length > 0)
                            {
                            }
                            else
                            {
                                WifiSourceError.Text = "Password must be confirmed";
                                CC = false;
                            }

                            // Runs whenever both texts are non-null, even if empty; a mismatch
                            // message replaces any earlier one because this check comes last.
                            if (ConfirmPasswordEntry.Text != null && PasswordEntry.Text != null)
                            {
                                if (PasswordEntry.Text != ConfirmPasswordEntry.Text)
                                {
                                    WifiSourceError.Text = "Passwords do not match";
                                    CC = false;
                                }
                                else
                                {
                                    registerUser.password = PasswordEntry.Text;
                                    registerUser.password_confirmation = ConfirmPasswordEntry.Text;
                                }
                            }





                            // On a failed check the form stays visible and nothing is sent.
                            if (!CC)
                            {
                                WifiSourceError.IsVisible = true;
                            }
                            else
                            {

                                // The form is hidden and a loading message and spinner are shown
                                // before the server call begins.
                                WifiSourceError.IsVisible = false;
                                ContactForm.IsVisible = false;

                                registerUser.originated_from = "app.dalvotra.io";

                                grid.IsVisible = false;
                                buttongrid.IsVisible = false;
                                Load.Text = "" + "Waiting for a response from the server...";
                                Load.IsVisible = true;
                                activity.IsVisible = true;
                                stack.Padding = new Thickness(20, 20, 20, 20);







                                // The service call runs on a thread-pool thread, so the UI stays
                                // responsive while waiting. Because the handler awaits it, the
                                // code after it runs back on the UI context and can touch the
                                // controls.
                                var msg = await System.Threading.Tasks.Task.Run(() => {
                                    return DependencyService.Get<IRegisterUser>().RegisterUser(registerUser);
                                });

                                // Exactly the string "created" counts as success. If msg is
                                // null, this throws and the catch below handles it.
                                if ("created".Equals(msg.message))
                                {
                                    Load.IsVisible = false;
                                    activity.IsVisible = false;
                                    SuccessOrFailureLabel.Text = "You have successfully created a Dalvotra account! Please check your email and verify your Dalvotra account in order to sign in and utilize the full capabilities of the Connected app.";
                                    SuccessOrFailureLabel.IsVisible = true;
                                    ContinueButton.IsVisible = true;
                                }
                                else
                                {
                                    // Field errors are checked in the order email, name, password,
                                    // phone, and only the first message of the first non-null list
                                    // is shown. If errors exist but none of these four match, the
                                    // label keeps whatever text it had before.
                                    if (msg.errors != null)
                                    {
                                        if (msg.errors.email != null && msg.errors.email[0] != null)
                                        {
                                            WifiSourceError.Text = msg.errors.email[0];
                                        }
                                        else if (msg.errors.name != null && msg.errors.name[0] != null)
                                        {
                                            WifiSourceError.Text = msg.errors.name[0];
                                        }
                                        else if (msg.errors.password != null && msg.errors.password[0] != null)
                                        {
                                            WifiSourceError.Text = msg.errors.password[0];
                                        }
                                        else if (msg.errors.phone != null && msg.errors.phone[0] != null)
                                        {
                                            WifiSourceError.Text = msg.errors.phone[0];
                                        }
                                    }
                                    else
                                    {
                                        // Without field errors, the server's message text is shown
                                        // as is.
                                        WifiSourceError.Text = msg.message;
                                    }
                                    
                                    // The form is restored so the user can correct the fields and
                                    // submit again.
                                    Load.IsVisible = false;
                                    activity.IsVisible = false;
                                    WifiSourceError.IsVisible = true;
                                    ContactForm.IsVisible = true;

                                    grid.IsVisible = true;
                                    buttongrid.IsVisible = true;
                                }
                            }

                            // Returning false makes the timer fire once. It is reached after a
                            // failed check or after the server reply, so the accept button works
                            // again one second later.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        // Exceptions here are logged at Info level.
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, error);

                        if (App.displayErrorMSG)
                        {
                            System.Console.WriteLine(error.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }

                        // The form is restored whichever step threw, including the server call or
                        // reading the reply.
                        Load.IsVisible = false;
                        activity.IsVisible = false;
                        ContactForm.IsVisible = true;
                        grid.IsVisible = true;
                        buttongrid.IsVisible = true;

                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                // The flag is set and never cleared here, so once the popup starts closing, later
                // taps on any of the buttons are ignored.
                CancelButton.Clicked += async (sender, e) => {
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        try
                        {
                            // Any exception from closing the popup is swallowed.
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        catch { }
                    }
                };

                // This button only becomes visible after a successful registration; it closes the
                // popup the same way cancel does.
                ContinueButton.Clicked += async (sender, e) => {
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        try
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        catch { }
                    }
                };



            }
            catch (Exception error)
            {
                // A constructor cannot await, so the error popup below is pushed without waiting
                // for it.
                RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Info, error);

                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(error.ToString());

                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(popup, true);

                }
            }
		}

        /// <summary>
        /// Label and entry fonts are an eighth of the width divided by three; the heading gets 5
        /// more. For a width of 360, 360 × 0.125 / 3 = 15, so the fields use 15 and the heading
        /// uses 20.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            ContactForm.FontSize = (width * .125) / 3 + 5;
            EmailLabel.FontSize = (width * .125) / 3;
            EmailEntry.FontSize = (width * .125) / 3;
            NameLabel.FontSize = (width * .125) / 3;
            NameEntry.FontSize = (width * .125) / 3;
            PasswordLabel.FontSize = (width * .125) / 3;
            PasswordEntry.FontSize = (width * .125) / 3;
            PhoneLabel.FontSize = (width * .125) / 3;
            PhoneEntry.FontSize = (width * .125) / 3;
            ConfirmPasswordLabel.FontSize = (width * .125) / 3;
            ConfirmPasswordEntry.FontSize = (width * .125) / 3;
        }
	}
}
