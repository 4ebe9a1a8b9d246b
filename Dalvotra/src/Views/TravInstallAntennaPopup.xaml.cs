/*
 * A code-built popup lets the user pick one of three antenna elevations on a snapping slider,
 * sends an absolute elevation move, and then waits for device status events before showing a
 * result. The constructor lays out three views in turn inside the XAML-declared stack: an input
 * view (slider and Adjust/Cancel), a waiting view (spinner and Cancel), and a result view
 * (message, Move Again, Continue). The move command goes out through the settings page's view
 * model, while status and angle events arrive from this popup's own view model. The local
 * functions OnStatusReceived, OnAnglesReceived and ShowSuccess share the commandInProgress,
 * angleRetries, currentAngles and degreesSelected fields.
 */
using Rg.Plugins.Popup.Services;
using Syncfusion.SfRangeSlider.XForms;
using System;
using System.Threading.Tasks;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using Dalvotra.Utility;
using Dalvotra.ViewModels.Trav;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravInstallAntennaPopup
    {
        /// <summary>
        /// Debounce flag shared by the Adjust, Cancel and Continue handlers, so a tap on any of
        /// them blocks the others until it is cleared.
        /// </summary>
        public bool ButtonClicked { get; set; } = false;

        /// <summary>
        /// Set once status 10611 is seen and cleared when a new move is sent, so terminal
        /// statuses are only handled after the current move's 10611 arrives.
        /// </summary>
        public bool commandInProgress;
        /// <summary>
        /// Counts 10614 statuses whose reported elevation was outside the tolerance; the popup
        /// gives up once it exceeds 5.
        /// </summary>
        public int angleRetries;
        /// <summary>
        /// Elevation sent to the motor; it starts at 13 to match the slider's starting value of 10,
        /// which maps to 13.
        /// </summary>
        public double degreesSelected { get; set; } = 13;
        /// <summary>
        /// Records which antenna image the slider last chose, so the image is only reloaded when
        /// the choice changes.
        /// </summary>
        public int imageAngle { get; set; } = 10;

        /// <summary>
        /// Latest angles reported by the view model; the "0" defaults mean a 10614 before any angle
        /// update is compared against 0.
        /// </summary>
        public CurrentAngles currentAngles = new CurrentAngles { AZ = "0", EL = "0", SK = "0" };
        /// <summary>
        /// Source of the status and angle events; it is separate from the page view model that
        /// receives the move command.
        /// </summary>
        public TravInstallAntennaViewModel viewModel;

        /// <summary>
        /// The page is used only to send the motor move from the Adjust handler.
        /// </summary>
        public TravInstallAntennaPopup(TravSettingsPage page)
        {
            // Must run first, because it creates the stack that every view below is added to.
            InitializeComponent();

            viewModel = new TravInstallAntennaViewModel();

            var installLabel = new Label()
            {
                Text = $"Adjust Elevation",
                FontSize = App.fontSize + 5,
                Margin = new Thickness(5, 5, 5, 25),
                HorizontalOptions = LayoutOptions.Center
            };

            var travlerImage = new Image
            {
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = ImageSource.FromResource("Dalvotra.images.Trav4400.png")
            };

            var degreesLabel = new Label
            {
                Text = $"13 degrees",
                FontSize = App.fontSize + 5,
                Margin = new Thickness(5, 5, 5, 5),
                HorizontalOptions = LayoutOptions.Center,
            };

            // Minimum 10, maximum 70 and tick frequency 30 give ticks at 10, 40 and 70; with
            // SnapsTo.Ticks, ValueChanging turns each tick into an elevation.
            var degreesSlider = new SfRangeSlider
            {
                RangeEnd = 70,
                RangeStart = 10,
                ShowRange = false,
                ShowValueLabel = false,
                ShowCustomLabel = false,
                SnapsTo = SnapsTo.Ticks,
                TickFrequency = 30,
                TickPlacement = TickPlacement.BottomRight,
                Maximum = 70,
                Minimum = 10,
                Value = 10,
                TrackColor = Color.DarkGray,
                Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                KnobColor = DalvotraColors.DalvotraBlue(),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
            var installbtn = new Button
            {
                Text = "Adjust",
                TextColor = Color.White,
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };

            var CancelButton = new Button
            {
                Text = "Cancel",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };

            // Also acts as the abort button during the wait; after it pops the popup,
            // ButtonClicked stays true.
            CancelButton.Clicked += async (sender, e) =>
            {
                // Make sure the same button is not clicked multiple times
                if (ButtonClicked)
                    return;
                ButtonClicked = true;
                try
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch { }
            };

            // Only a row is defined, so the Cancel and Adjust buttons end up in columns 0 and 1 of
            // one 50-unit row.
            var buttongrid = new Grid
            {
                Padding = new Thickness(20,10,20,0),
                RowDefinitions =
                {
                     new RowDefinition { Height = new GridLength(50)}
                }
            };
            buttongrid.Children.Add(installbtn, 1, 0);
            buttongrid.Children.Add(CancelButton, 0, 0);

            var MoveAgainButton = new Button
            {
                Text = "Move Again",
                TextColor = Color.White,
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var ContinueButton = new Button
            {
                Text = "Continue",
                TextColor = Color.White,
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Closes the popup from the result view, using the same debounce as Cancel.
            ContinueButton.Clicked += async (sender, e) =>
            {
                // Make sure the same button is not clicked multiple times
                if (ButtonClicked)
                    return;
                ButtonClicked = true;
                try
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch { }
            };

            // Builds the input view; MoveAgainButton later re-adds these views in this same order.
            stack.Children.Add(installLabel);
            stack.Children.Add(travlerImage);
            stack.Children.Add(degreesLabel);
            stack.Children.Add(degreesSlider);
            stack.Children.Add(buttongrid);

            // The text is set here with the default 13 and rewritten by the slider handler each
            // time the selection changes.
            var WaitingLabel = new Label
            {
                Text = $"Adjusting elevation to {degreesSelected} degrees...",
                TextColor = Color.FromHex("#565656"),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.Center
            };

            var activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true
            };

            var SuccessLabel = new Label
            {
                Text = $"The elevation has been adjusted to {degreesSelected} degrees",
                TextColor = Color.FromHex("#565656"),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.Center
            };

            // Swaps the input view for the waiting view, sends the move, then listens for status
            // until a terminal code arrives.
            installbtn.Clicked += (sender, e) =>
            {
                // Make sure the same button is not clicked multiple times
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    stack.Children.Remove(installLabel);
                    stack.Children.Remove(degreesLabel);
                    stack.Children.Remove(degreesSlider);
                    stack.Children.Remove(buttongrid);
                    stack.Children.Remove(travlerImage);
                    // Takes Cancel out of the grid before adding it to the stack, so the same
                    // button is shown during the wait; ShowSuccess returns it to the grid.
                    buttongrid.Children.Remove(CancelButton);
                    stack.Children.Add(WaitingLabel);
                    stack.Children.Add(activityIndicator);
                    stack.Children.Add(CancelButton);
                    // Clears the state left by a previous move, so a 10611 from this move is
                    // needed before terminal codes count and retries start again from zero.
                    commandInProgress = false;
                    angleRetries = 0;
                    // The move is sent before the handlers subscribe, so any status raised before
                    // the subscriptions below is not seen by this popup.
                    page.viewModel.MoveMotor(MotorMovement.Absolute, Motor.EL, degreesSelected);
                    viewModel.OnSendStatusToView += OnStatusReceived;
                    viewModel.OnSendAnglesToView += OnAnglesReceived;

                    // A one-shot timer clears the debounce after one second, which lets Adjust
                    // work again after Move Again; until then Cancel taps are ignored.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false; // runs again, or false to stop
                    });
                }
            };

            // Returns from the result view to the input view with the previous slider position and
            // labels still in place; events are already unsubscribed at this point.
            MoveAgainButton.Clicked += (sender, e) =>
            {
                stack.Children.Remove(SuccessLabel);
                stack.Children.Remove(MoveAgainButton);
                stack.Children.Remove(ContinueButton);
                stack.Children.Add(installLabel);
                stack.Children.Add(travlerImage);
                stack.Children.Add(degreesLabel);
                stack.Children.Add(degreesSlider);
                stack.Children.Add(buttongrid);
            };

            // Compares the value's string form with the tick values, so only exact tick values
            // change the selection; for example 40 selects 45 degrees and the second image, and 10
            // selects 13 degrees.
            degreesSlider.ValueChanging += (sender, args) =>
            {
                Console.WriteLine($"Degrees selected {args.Value}");
                if(args.Value.ToString().Equals("40"))
                {
                    if(imageAngle != 45)
                    {
                        travlerImage.Source = ImageSource.FromResource("Dalvotra.images.Trav7400.png");
                    }
                    imageAngle = 45;
                    degreesLabel.Text = $"45 degrees";
                    degreesSelected = 45;
                    WaitingLabel.Text = $"Adjusting elevation to {degreesSelected} degrees...";
                    SuccessLabel.Text = $"The elevation has been adjusted to {degreesSelected} degrees";
                }
                else if (args.Value.ToString().Equals("10"))
                {
                    if (imageAngle != 10)
                    {
                        travlerImage.Source = ImageSource.FromResource("Dalvotra.images.Trav4400.png");
                    }
                    imageAngle = 13;
                    degreesLabel.Text = $"13 degrees";
                    degreesSelected = 13;
                    WaitingLabel.Text = $"Adjusting elevation to {degreesSelected} degrees...";
                    SuccessLabel.Text = $"The elevation has been adjusted to {degreesSelected} degrees";
                }
                else if (args.Value.ToString().Equals("70"))
                {
                    if (imageAngle != 70)
                    {
                        travlerImage.Source = ImageSource.FromResource("Dalvotra.images.Trav18401.png");
                    }
                    imageAngle = 70;
                    degreesLabel.Text = $"{args.Value} degrees";
                    // Only this branch takes the slider value directly, giving 70.
                    degreesSelected = args.Value;
                    WaitingLabel.Text = $"Adjusting elevation to {degreesSelected} degrees...";
                    SuccessLabel.Text = $"The elevation has been adjusted to {degreesSelected} degrees";
                }
            };

            // Keeps the latest angles so the 10614 branch can check the reached elevation.
            void OnAnglesReceived(CurrentAngles angles)
            {
                currentAngles = angles;
            }

            // Runs on each status event, first marking that the current move has started with
            // 10611, then acting on terminal codes; every branch that shows a result unsubscribes
            // both handlers first, so later events do nothing.
            async void OnStatusReceived(DisplayStatus status)
            {
                if (status.ODUStatus.Equals("10611"))
                {
                    commandInProgress = true;
                }
                if(commandInProgress)
                {
                    if(status.ODUStatus.Equals("10613"))
                    {
                        // Unsubscribing before ShowSuccess stops later statuses from adding the
                        // result views a second time.
                        viewModel.OnSendStatusToView -= OnStatusReceived;
                        viewModel.OnSendAnglesToView -= OnAnglesReceived;
                        SuccessLabel.Text = "There was an issue adjusting the elevation. Please try again or contact Dalvotra support if this issue persists.";
                        ShowSuccess();
                    }
                    else if (status.ODUStatus.Equals("10614"))
                    {
                        viewModel.OnSendStatusToView -= OnStatusReceived;
                        viewModel.OnSendAnglesToView -= OnAnglesReceived;
                        // If EL does not parse, TryParse leaves 0, which fails the tolerance check
                        // unless the target is within one degree of zero.
                        var currentangle = 0f;
                        float.TryParse(currentAngles.EL, out currentangle);
                        // Open one-degree tolerance: for a target of 45, an EL of 44.3 succeeds,
                        // while 44 or 46 is treated as a miss.
                        if (currentangle > degreesSelected - 1 && currentangle < degreesSelected + 1)
                        {
                            SuccessLabel.Text = $"The elevation has been adjusted to {degreesSelected} degrees";
                            ShowSuccess();
                        }
                        else
                        {
                            // On a miss the handlers are subscribed again so a later 10614 can be
                            // checked against newer angles; no new move is sent here.
                            viewModel.OnSendStatusToView += OnStatusReceived;
                            viewModel.OnSendAnglesToView += OnAnglesReceived;
                            await Task.Delay(TimeSpan.FromSeconds(1));
                            angleRetries = angleRetries + 1;
                        }

                        // angleRetries is a field and is reset when a new move is sent, so retries
                        // do not carry over across Move Again within the same popup.
                        if (angleRetries > 5)
                        {
                            // Reached on the sixth miss (angleRetries 6); the message reports the
                            // last EL string as received.
                            viewModel.OnSendStatusToView -= OnStatusReceived;
                            viewModel.OnSendAnglesToView -= OnAnglesReceived;
                            SuccessLabel.Text = $"The elevation has been adjusted to {currentAngles.EL} but not to the desired value of {degreesSelected} degrees. Please try again or contact Dalvotra support if this issue persists.";
                            ShowSuccess();
                        }
                    }
                    else if (status.ODUStatus.Equals("10610"))
                    {
                        // 10613, 10610, 10615, 10616 and 10617 are handled the same way, ending
                        // with the same general failure message.
                        viewModel.OnSendStatusToView -= OnStatusReceived;
                        viewModel.OnSendAnglesToView -= OnAnglesReceived;
                        SuccessLabel.Text = "There was an issue adjusting the elevation. Please try again or contact Dalvotra support if this issue persists.";
                        ShowSuccess();
                    }
                    else if (status.ODUStatus.Equals("10615"))
                    {
                        viewModel.OnSendStatusToView -= OnStatusReceived;
                        viewModel.OnSendAnglesToView -= OnAnglesReceived;
                        SuccessLabel.Text = "There was an issue adjusting the elevation. Please try again or contact Dalvotra support if this issue persists.";
                        ShowSuccess();
                    }
                    else if (status.ODUStatus.Equals("10616"))
                    {
                        viewModel.OnSendStatusToView -= OnStatusReceived;
                        viewModel.OnSendAnglesToView -= OnAnglesReceived;
                        SuccessLabel.Text = "There was an issue adjusting the elevation. Please try again or contact Dalvotra support if this issue persists.";
                        ShowSuccess();
                    }
                    else if (status.ODUStatus.Equals("10617"))
                    {
                        viewModel.OnSendStatusToView -= OnStatusReceived;
                        viewModel.OnSendAnglesToView -= OnAnglesReceived;
                        SuccessLabel.Text = "There was an issue adjusting the elevation. Please try again or contact Dalvotra support if this issue persists.";
                        ShowSuccess();
                    }
                }
            }

            // Replaces the waiting view with the result view, using whatever SuccessLabel.Text the
            // caller has just set.
            bool ShowSuccess()
            {
                stack.Children.Remove(WaitingLabel);
                stack.Children.Remove(activityIndicator);
                stack.Children.Remove(CancelButton);
                // Puts Cancel back in column 0 of the grid so the input view is complete if Move
                // Again is tapped.
                buttongrid.Children.Add(CancelButton, 0, 0);
                stack.Children.Add(SuccessLabel);
                stack.Children.Add(MoveAgainButton);
                stack.Children.Add(ContinueButton);
                // The return value is not read by any caller in this file.
                return false;
            }
        }
    }
}
