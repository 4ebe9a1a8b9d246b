/*
 * Builds an elevation calibration popup as a series of screens swapped in and out of the stack
 * layout: a first question with Calibrate and Cancel, a waiting screen, then either an error
 * message or a backstop question with Yes and No. Pressing Calibrate asks the view model to start
 * calibration and subscribes a local handler to its status events, and the status code in each
 * event decides which screen comes next. Yes sends the confirmation and closes every popup after a
 * fixed wait, while Cancel, relabelled Continue on the end screens, closes them at once. All four
 * button handlers share the ButtonClicked flag, so a quick second tap is ignored.
 */
#pragma warning disable CS0108

using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.Views
{
    /// <summary>
    /// View for the popup that gives the options to calibrate the elevation view
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TravElCalPopup : global::Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Carries both commands, CalibrateElevation and ConfirmCalibration, and raises
        /// OnSendStatusToView, whose status codes drive the screen changes in the Calibrate
        /// handler.
        /// </summary>
        public global::Dalvotra.ViewModels.Trav.TravElCalViewModel viewModel;
        public Models.Dalvotra.Device.Traveler.CurrentAngles previousAngles;
        public int sameAngleCount;

        //Bool variable to track if button was clicked, prevents spamming 
        //UI thread leading to calibartion issue ON the ODU
        public bool ButtonClicked { get; set; }

        /// <summary>
        /// Becomes true when status 10611 arrives, and until then the status handler ignores every
        /// other code. Nothing in this class sets it back to false.
        /// </summary>
        private bool commandInProgress;

        //Constructor for the view
        public TravElCalPopup()
        {
            InitializeComponent();
            viewModel = new ViewModels.Trav.TravElCalViewModel();
            previousAngles.AZ = "500";
            previousAngles.EL = "500";
            previousAngles.SK = "500";

            #region ElevationCalPage
            Label CalLabel = new Label
            {
                Text = "Are you sure you want to calibrate the elevation?",
                Margin = new Thickness(5),
                FontSize = App.fontSize
            };

            Button AcceptButton = new Button
            {
                Text = "Calibrate",
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                Margin = new Thickness(0, 0, 0, 10),
                FontSize = App.fontSize
            };
            Button CancelButton = new Button
            {
                Text = "Cancel",
                BackgroundColor = Color.FromHex("#008bce"),
                FontSize = App.fontSize,
                Margin = new Thickness(0, 0, 0, 10),
                TextColor = Color.White
            };
            // PopAllAsync closes every popup on the navigation stack, not only this one. Because
            // of the ButtonClicked check, a tap does nothing within one second of another button
            // press, and nothing after Yes, which never clears the flag.
            CancelButton.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    try
                    {
                        await PopupNavigation.Instance.PopAllAsync();
                    }
                    catch { }
                }
                
            };
            #endregion


            #region ElCalConfirm
            Label ElCalConfirmLabel = new Label
            {
                Text = "Is the antenna in the backstop position?",
                Margin = new Thickness(5),
                FontSize = App.fontSize
            };
            Image travlerImage = new Image
            {
                Source = ImageSource.FromResource("Dalvotra.images.Trav18401.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(5)
            };
            Button ElCalConfirmedButton = new Button
            {
                Text = "Yes",
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                Margin = new Thickness(0, 0, 0, 10),
                FontSize = App.fontSize
            };
            Button NoButton = new Button
            {
                Text = "No",
                BackgroundColor = Color.FromHex("#008bce"),
                FontSize = App.fontSize,
                Margin = new Thickness(0, 0, 0, 10),
                TextColor = Color.White
            };
            // The grid has no column definitions, so placing children in columns 0 and 1 creates
            // two columns, with Cancel or No on the left and Calibrate or Yes on the right. The
            // same grid object is emptied and refilled for the backstop question.
            Grid buttongrid = new Grid
            {
                Padding = new Thickness(20, 10, 20, 0),
                RowDefinitions =
                {
                new RowDefinition { Height = new GridLength(50) }
                },
            };

            buttongrid.Children.Add(AcceptButton, 1, 0);
            buttongrid.Children.Add(CancelButton, 0, 0);
            #endregion

            Label WaitingLabel = new Label
            {
                Text = "Calibrating the elevation...",
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#565656"),
                FontSize = App.fontSize
            };

            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The flag is set before any work so that a second tap arriving while the screen is
            // being swapped cannot send the calibration command twice.
            AcceptButton.Clicked += (sender, e) =>
              {
                  if (!ButtonClicked)
                  {
                      ButtonClicked = true;
                      // Swaps the question and its buttons for the waiting label and spinner
                      // before the command is sent, so the user sees progress at once.
                      stack.Children.Remove(CalLabel);
                      stack.Children.Remove(buttongrid);
                      stack.Children.Add(WaitingLabel);
                      stack.Children.Add(activityIndicator);
                      viewModel.CalibrateElevation();
                      // A local function, so it can reach the views built above and rebuild the
                      // screen from inside a status event. Removing it with -= matches the
                      // subscription below because both refer to the same local function over the
                      // same captured variables.
                      void OnStatus(Models.Dalvotra.Device.Traveler.DisplayStatus status)
                      {
                          if (status.ODUStatus.Equals("10611"))
                          {
                              commandInProgress = true;
                          }
                          // Codes not listed below, 10611 included, leave the screen as it is and
                          // keep the handler subscribed until one of the listed codes arrives.
                          if (commandInProgress)
                          {
                              // Each end state unsubscribes first, so later status events cannot
                              // change the screen again. The failure codes 10613, 10610, 10615,
                              // 10616 and 10617 all lead to the same screen: the same message, no
                              // spinner, and Cancel shown as Continue.
                              if (status.ODUStatus.Equals("10613"))
                              {
                                  //Something went wrong with the command
                                  viewModel.OnSendStatusToView -= OnStatus;
                                  CancelButton.Text = "Continue";
                                  stack.Children.Remove(activityIndicator);
                                  WaitingLabel.Text = "There was an issue calibrating the elevation. Please try again or contact Dalvotra support if this issue persists.";
                                  // Cancel is added straight to the stack because buttongrid, its
                                  // usual container, was taken off the stack when calibration
                                  // started.
                                  stack.Children.Add(CancelButton);
                              }
                              else if (status.ODUStatus.Equals("10614"))
                              {
                                  //Read to confirm calibration
                                  viewModel.OnSendStatusToView -= OnStatus;
                                  // Clears the waiting screen and refills buttongrid with Yes and
                                  // No in the columns Calibrate and Cancel used, then shows the
                                  // backstop question with the image above the buttons.
                                  stack.Children.Remove(WaitingLabel);
                                  stack.Children.Remove(activityIndicator);
                                  buttongrid.Children.Remove(AcceptButton);
                                  buttongrid.Children.Remove(CancelButton);
                                  buttongrid.Children.Add(ElCalConfirmedButton, 1, 0);
                                  buttongrid.Children.Add(NoButton, 0, 0);
                                  stack.Children.Add(ElCalConfirmLabel);
                                  stack.Children.Add(travlerImage);
                                  stack.Children.Add(buttongrid);

                              }
                              else if (status.ODUStatus.Equals("10610"))
                              {
                                  //Elev Failed
                                  viewModel.OnSendStatusToView -= OnStatus;
                                  CancelButton.Text = "Continue";
                                  stack.Children.Remove(activityIndicator);
                                  WaitingLabel.Text = "There was an issue calibrating the elevation. Please try again or contact Dalvotra support if this issue persists.";
                                  stack.Children.Add(CancelButton);
                              }
                              else if (status.ODUStatus.Equals("10615"))
                              {
                                  //Command Timed Out
                                  viewModel.OnSendStatusToView -= OnStatus;
                                  CancelButton.Text = "Continue";
                                  stack.Children.Remove(activityIndicator);
                                  WaitingLabel.Text = "There was an issue calibrating the elevation. Please try again or contact Dalvotra support if this issue persists.";
                                  stack.Children.Add(CancelButton);
                              }
                              else if (status.ODUStatus.Equals("10616"))
                              {
                                  //Command Rejected
                                  viewModel.OnSendStatusToView -= OnStatus;
                                  CancelButton.Text = "Continue";
                                  stack.Children.Remove(activityIndicator);
                                  WaitingLabel.Text = "There was an issue calibrating the elevation. Please try again or contact Dalvotra support if this issue persists.";
                                  stack.Children.Add(CancelButton);
                              }
                              else if (status.ODUStatus.Equals("10617"))
                              {
                                  //Failure to start, low battery
                                  viewModel.OnSendStatusToView -= OnStatus;
                                  CancelButton.Text = "Continue";
                                  stack.Children.Remove(activityIndicator);
                                  WaitingLabel.Text = "There was an issue calibrating the elevation. Please try again or contact Dalvotra support if this issue persists.";
                                  stack.Children.Add(CancelButton);
                              }
                          }
                      }
                      // The subscription is made only after CalibrateElevation has been called.
                      viewModel.OnSendStatusToView += OnStatus;

                      // Returning false makes the timer run once. ButtonClicked is cleared one
                      // second after the tap, so the buttons on whichever screen follows will
                      // respond.
                      Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                      {
                          ButtonClicked = false;
                          return false;
                      });
                  }
              };

            // ButtonClicked is never cleared here because this handler always ends by closing the
            // popups.
            ElCalConfirmedButton.Clicked += async (sender, e) =>
             {
                 if (!ButtonClicked)
                 {
                     ButtonClicked = true;
                     stack.Children.Remove(ElCalConfirmLabel);
                     stack.Children.Remove(travlerImage);
                     stack.Children.Remove(buttongrid);
                     WaitingLabel.Text = "Confirming...";
                     stack.Children.Add(WaitingLabel);
                     stack.Children.Add(activityIndicator);
                     // The three second delay, not any reply from the view model, decides when the
                     // popup closes. No status handler is attached for this step.
                     viewModel.ConfirmCalibration();
                     await Task.Delay(TimeSpan.FromSeconds(3));
                    try
                     {
                         await PopupNavigation.Instance.PopAllAsync();
                    }
                     catch { }
                 }
             };

            // Choosing No leaves the calibration unconfirmed and shows a stow reminder in place of
            // the backstop question, with Cancel relabelled Continue as the only way out.
            NoButton.Clicked += (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    stack.Children.Remove(ElCalConfirmLabel);
                    stack.Children.Remove(travlerImage);
                    stack.Children.Remove(buttongrid);
                    WaitingLabel.Text = "Make sure the unit can be stowed. If any issues arise please contact Dalvotra Support";
                    stack.Children.Add(WaitingLabel);
                    CancelButton.Text = "Continue";
                    stack.Children.Add(CancelButton);
                    // The one-shot timer clears the flag after one second so the Continue button
                    // can close the popup.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }
            };

            //Add elements to the stack layout
            stack.Children.Add(CalLabel);
            // Only the first screen, the question with Calibrate and Cancel, is in the layout when
            // the popup first appears. Every later screen is added by the button and status
            // handlers.
            stack.Children.Add(buttongrid);
        }
    }
}
