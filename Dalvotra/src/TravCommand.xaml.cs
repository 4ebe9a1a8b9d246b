/*
 * A popup that lets the user pick one motion or homing command from a list, send it to the device
 * at the stored connection address, and see whether it arrived. The picker's change handler turns
 * the chosen label into a command token and writes it both into a shared request object and into
 * CommandSelected. The Accept handler reads that state, hides the input controls, sends the
 * request on a background task and then shows a success or error message with a Continue button.
 * ButtonClicked is shared by Accept, Cancel and Continue so that repeated taps are ignored until a
 * timer clears it.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravCommand : Rg.Plugins.Popup.Pages.PopupPage
    {
        public bool preventBackButton { set; get; }
        /// <summary>
        /// Holds "N/A" until a command is picked, and the Accept handler treats "N/A" as nothing
        /// selected; otherwise it holds the same token sent to the device, such as "HomeAz".
        /// </summary>
        public string CommandSelected { set; get; }
        public string imagePath { set; get; }
        public bool connectResult { set; get; }
        /// <summary>
        /// Debounce flag shared by every button handler: a handler runs only while it is false and
        /// sets it to true straight away.
        /// </summary>
        public bool ButtonClicked { set; get; }

        public TravCommand(ConnectInformation connectInformation)
        {
            InitializeComponent();
            ButtonClicked = false;

            imagePath = "Dalvotra.images.";
            CommandSelected = "N/A";

            Picker CommandPicker = new Picker { Title = "Select Command", VerticalOptions = LayoutOptions.CenterAndExpand };
            // These display labels must match the strings tested in the SelectedIndexChanged
            // handler exactly, or picking one leaves the command unset.
            CommandPicker.ItemsSource = new List<string> { "Abort",
            "Clear Limit Switch",
            "Search",
            "Stow",
            "Home All",
            "Home Azimuth",
            "Home Elevation",
            "Home Skew",
            "Stop All",
            "Stop Azimuth",
            "Stop Elevation",
            "Stop Skew" };

            Button b = new Button { Text = "Accept", TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), Margin = new Thickness(0, 0, 0, 10) };
            Button c = new Button { Text = "Cancel", TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), Margin = new Thickness(0, 0, 0, 10) };
            c.Clicked += CancelButton_Clicked;

            Button ContinueButton = new Button { Text = "Continue", TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), Margin = new Thickness(0, 0, 0, 10) };
            ContinueButton.Clicked += CancelButton_Clicked;

            // Only a row is defined; the columns are created on demand, so Cancel sits in column 0
            // on the left and Accept in column 1 on the right.
            Grid buttongrid = new Grid();
            buttongrid.Padding = new Thickness(20, 10, 20, 0);
            buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            buttongrid.Children.Add(b, 1, 0);
            buttongrid.Children.Add(c, 0, 0);

            Label WaitingLabel = new Label { Text = "Please wait for the device to receive the command...", TextColor = Color.FromHex("#565656"), FontSize = 20, HorizontalOptions = LayoutOptions.Center };

            ActivityIndicator activityIndicator = new ActivityIndicator()
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true
            };

            Label SuccessLabel = new Label { Text = "The command has been received!", TextColor = Color.FromHex("#565656"), FontSize = 20, HorizontalOptions = LayoutOptions.Center };

            Label ErrorLabel = new Label { Text = "There was an error communicating to the device. Please try again later.", TextColor = Color.FromHex("#565656"), FontSize = 20, HorizontalOptions = LayoutOptions.Center };

            Random random = new Random();
            // Random.Next(0, 999) returns a value from 0 to 998, which becomes the request's
            // resourceid as text, so 42 becomes "42".
            int SearchRand = random.Next(0, 999);
            string a = SearchRand.ToString();
            // The "as" cast gives null if the ConnectIP property holds something other than a
            // string; a missing key makes the indexer throw.
            string hostIP = Application.Current.Properties["ConnectIP"] as string;

            // This single request object is captured by both the picker handler and the Accept
            // handler, so the last selection made before Accept is the one sent.
            CommandTrav commandObject = new CommandTrav { resourceid = a, TravCommandObject = new TravCommandObject() };

            stack.Children.Add(CommandPicker);


            stack.Children.Add(buttongrid);

            CommandPicker.SelectedIndexChanged += (sender, e) =>
            {
                // The list's labels are mapped to shorter tokens, for example "Home Azimuth"
                // becomes "HomeAz" and "Clear Limit Switch" becomes "ClearLimitSwitch"; an index
                // of -1 means nothing is selected.
                if (CommandPicker.SelectedIndex == -1)
                {
                    // No Command Selected
                    CommandSelected = "N/A";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Search"))
                {
                    commandObject.TravCommandObject.Command = "Search";
                    CommandSelected = "Search";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Abort"))
                {
                    commandObject.TravCommandObject.Command = "Abort";
                    CommandSelected = "Abort";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Clear Limit Switch"))
                {
                    commandObject.TravCommandObject.Command = "ClearLimitSwitch";
                    CommandSelected = "ClearLimitSwitch";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Stow"))
                {
                    commandObject.TravCommandObject.Command = "Stow";
                    CommandSelected = "Stow";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Home All"))
                {
                    commandObject.TravCommandObject.Command = "HomeAll";
                    CommandSelected = "HomeAll";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Home Azimuth"))
                {
                    commandObject.TravCommandObject.Command = "HomeAz";
                    CommandSelected = "HomeAz";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Home Elevation"))
                {
                    commandObject.TravCommandObject.Command = "HomeEl";
                    CommandSelected = "HomeEl";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Home Skew"))
                {
                    commandObject.TravCommandObject.Command = "HomeSk";
                    CommandSelected = "HomeSk";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Stop All"))
                {
                    commandObject.TravCommandObject.Command = "StopAll";
                    CommandSelected = "StopAll";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Stop Azimuth"))
                {
                    commandObject.TravCommandObject.Command = "StopAz";
                    CommandSelected = "StopAz";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Stop Elevation"))
                {
                    commandObject.TravCommandObject.Command = "StopEl";
                    CommandSelected = "StopEl";
                }
                else if (CommandPicker.Items[CommandPicker.SelectedIndex].Equals("Stop Skew"))
                {
                    commandObject.TravCommandObject.Command = "StopSk";
                    CommandSelected = "StopSk";
                }
            };

            b.Clicked += async delegate (object sender, EventArgs e)
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    // Tapping Accept with nothing picked only shows the error label; the flag is
                    // still cleared by the timer below, so the user can pick and try again.
                    if (CommandSelected == "N/A")
                    {
                        // Make the No Command Selected Error to be visible
                        CommandSourceError.IsVisible = true;
                    }
                    else // A command has been selected
                    {
                        // The picker and both buttons are hidden so that while the send runs, only
                        // the waiting text and spinner can be seen or tapped.
                        CommandSourceError.IsVisible = false;
                        CommandPicker.IsVisible = false;
                        buttongrid.IsVisible = false;

                        stack.Children.Add(WaitingLabel);
                        stack.Children.Add(activityIndicator);

                        // The send runs on a thread-pool task so the UI stays responsive;
                        // ButtonClicked stays true for the whole wait, so Accept and Cancel taps
                        // during the send are ignored.
                        ResponseObject responseToken = await System.Threading.Tasks.Task.Run<ResponseObject>(() =>
                        {

                            // The initial "True" is always replaced, either by the service's
                            // result or by "failed" if the call throws, so an exception becomes an
                            // ordinary error result.
                            ResponseObject responseObj = new ResponseObject { task = "True" };


                            try
                            {
                                responseObj = DependencyService.Get<ISendCommand>().SendCommandTrav(commandObject, hostIP);
                            }
                            catch (Exception)
                            {
                                responseObj = new ResponseObject { task = "failed" };
                            }

                            return responseObj;
                        });

                        // Only the exact string "success" counts as delivered; "failed", "True" or
                        // any other value leads to the error message.
                        if (responseToken.task == "success")
                        {
                            // The spinner is hidden and stopped rather than removed, and the
                            // result label and Continue button are appended below it in the stack.
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            activityIndicator.IsRunning = false;
                            activityIndicator.IsEnabled = false;
                            stack.Children.Add(SuccessLabel);
                            stack.Children.Add(ContinueButton);
                        }
                        else
                        {
                            WaitingLabel.IsVisible = false;
                            activityIndicator.IsVisible = false;
                            activityIndicator.IsRunning = false;
                            activityIndicator.IsEnabled = false;
                            stack.Children.Add(ErrorLabel);
                            stack.Children.Add(ContinueButton);
                        }


                    }

                    // The flag is cleared one second after the handler finishes, whether the send
                    // ran or the no-selection error was shown; a Continue tap within that second
                    // is ignored.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        // Returning false makes the timer fire once only.
                        return false;
                    });

                }
            };

            // Call a lambda that initially focuses on the Picker (after a delay)
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                // Focusing the picker opens its selection list, so the user is asked to choose a
                // command straight away.
                CommandPicker.Focus();
                return false;
            });
        }

        /// <summary>
        /// Also used by the Continue button, so after a result is shown Continue closes the popup
        /// the same way Cancel does.
        /// </summary>
        void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                // The flag is not cleared here, so once a close has started, further taps on
                // Cancel, Continue or Accept do nothing.
                ButtonClicked = true;

                PopupNavigation.Instance.PopAsync();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Returning true tells the platform that the press has been handled, so it does not run
        /// its own back navigation; with preventBackButton false (its default) the popup is closed,
        /// and with it true the press is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {

            if (!preventBackButton)
            {
                //Close the popup if the backbutton is pressed
                PopupNavigation.Instance.PopAsync();

                return true;
            }
            else
                return true;
        }
    }
}
