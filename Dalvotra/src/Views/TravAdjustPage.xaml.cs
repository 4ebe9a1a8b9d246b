/*
 * Drives a portrait page that nudges an antenna's elevation, azimuth and skew by a chosen
 * increment and can walk it back to where it started. Arrow presses call the view model's
 * MoveMotor with a relative step and add that step to a running total for that axis. The view
 * model feeds angle readings and device status back through two events. A command counts as
 * finished once the padded readings stay the same for three updates in a row. The
 * return-to-original tap replays the negated totals one axis at a time, elevation, then azimuth,
 * then skew, and checks each axis against its first reading within one degree. Shared flags decide
 * which path may run, and InitView builds the grid and labels the handlers touch before it
 * subscribes those handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Dalvotra.ViewModels.Trav;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using Dalvotra.CustomViews.Trav;
using Dalvotra.CustomViews.Components;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Dalvotra.Utility;
using Dalvotra.Interfaces;
using Dalvotra.Models;

namespace Dalvotra.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TravAdjustPage : WGStandardPage
	{
		#region Page Layout Variables

		private Grid pageGrid;

		private ContentView pageSpecificContent;
		/// <summary>
		/// Created anew in each OnAppearing before InitView places it in the top row of the page
		/// grid.
		/// </summary>
		public TravAdjustStatusBar travAdjustStatusBar;
		/// <summary>
		/// Recreated by every InitView call; its OnStowAdjustPressed event starts the stow sequence
		/// in StowButtonPressed.
		/// </summary>
		private TravAdjustBottomControlView travAdjustBottomControlView;
		/// <summary>
		/// Created once in the constructor and kept across appearances. It sends the motor and stow
		/// commands and raises the angle and status events that InitView subscribes to and
		/// OnDisappearing removes.
		/// </summary>
		TravAdjustPageViewModel viewModel;
        /// <summary>
        /// Holds the six arrow buttons. Its opacity is only a visual cue (0.4 dimmed, 1 active);
        /// adjustmentInProcess is what actually blocks presses.
        /// </summary>
        public Grid arrowGrid;
        /// <summary>
        /// Degrees per arrow press, parsed from the picker. It stays 0 until a nonzero item is
        /// chosen, and choosing "0" later leaves the last value in place.
        /// </summary>
        public double incrementValue;
        /// <summary>
        /// Current angles as numbers. Only the elevation value is refreshed from readings, and it
        /// alone drives the safe-angle check.
        /// </summary>
        public double currentSkewInteger;
        public double currentAzimuthInteger;
        public double currentElevationInteger;
        /// <summary>
        /// Debounce for the return-to-original tap. It is set when a tap is accepted and cleared by
        /// ClickButtonAgain about a second after the tap's two-second wait, so roughly three
        /// seconds pass before another tap counts.
        /// </summary>
        public bool ButtonClicked { get; set; }
        #endregion
        /// <summary>
        /// Offers the step sizes. Apart from ResetGrid, a nonzero choice here is the only thing
        /// that clears adjustmentInProcess.
        /// </summary>
        public Picker IncrementPicker;
        /// <summary>
        /// While true, arrow presses are ignored. It starts true so the arrows stay blocked until
        /// an increment is chosen, is set by each move, and is cleared by ResetGrid or by a nonzero
        /// picker choice.
        /// </summary>
        public bool adjustmentInProcess;
        /// <summary>
        /// Set on the first angle reading so the Original column is captured only once. InitView
        /// does not clear it, so the originals survive the page reappearing.
        /// </summary>
        public bool initialAngles;
        /// <summary>
        /// True while a move awaits confirmation; only then are readings compared for the
        /// three-in-a-row settle test.
        /// </summary>
        public bool commandInProgress;
        /// <summary>
        /// Set four seconds after a stow request. While it is true, a matching state code in a
        /// status update finishes the stow and the safe-angle popup is suppressed. ResetGrid clears
        /// it.
        /// </summary>
        public bool stowIssued;
        /// <summary>
        /// Marks that a settled reading belongs to the return-to-original sequence, so it checks
        /// the current axis against its original instead of just ending the command.
        /// </summary>
        public bool checkAngle;
        public bool returnToOriginal;
        /// <summary>
        /// Axis the return sequence is checking: 0 is elevation, 1 is azimuth, 2 is skew.
        /// </summary>
        public int originalPositionStep;
        /// <summary>
        /// Counts settled readings that missed the original angle for the current axis; more than
        /// five abandons the return sequence.
        /// </summary>
        public int angleRetries;
        public bool eventsRegistered;
        /// <summary>
        /// New-column labels, rewritten on every angle reading; the comparison and retry logic
        /// parses their text back into numbers.
        /// </summary>
        public SizableFontLabel newElevation;
        public SizableFontLabel newAzimuth;
        public SizableFontLabel newSkew;
        /// <summary>
        /// Original-column labels. They are filled from the first reading, or from the stored
        /// originals when InitView rebuilds the page.
        /// </summary>
        public SizableFontLabel originalElevation;
        public SizableFontLabel originalAzimuth;
        public SizableFontLabel originalSkew;
        /// <summary>
        /// Net relative movement commanded on each axis since the originals were captured. Arrow
        /// presses add or subtract the increment, and the return sequence sends the negated total
        /// and then zeroes it once the axis matches. Example: two +0.5 elevation presses give 1.0,
        /// so the return moves elevation by -1.0.
        /// </summary>
        public double elevationChange;
        public double azimuthChange;
        public double skewChange;
        /// <summary>
        /// First-reading angles as numbers. 750 is the starting value that InitView compares
        /// against to tell whether originals have already been captured.
        /// </summary>
        public double originalElevationInteger = 750;
        public double originalAzimuthInteger = 750;
        public double orignalSkewInteger = 750;
        /// <summary>
        /// Padded strings from the last reading, compared against the next one to detect that
        /// motion has stopped.
        /// </summary>
        public CurrentAngles previousAngles;
        /// <summary>
        /// Consecutive readings that matched the previous one while a command was in progress;
        /// reaching 3 counts as settled and resets the count to 0.
        /// </summary>
        public int sameAngleCount;
        /// <summary>
        /// Set once the safe-angle popup has been shown, so it appears only once per excursion. It
        /// is cleared when elevation returns to 13 through 80. While it is set, the
        /// return-to-original tap does nothing.
        /// </summary>
        public bool safeAngleAlert;
        /// <summary>
        /// Set when an ODU error popup is shown so later status updates do not stack more popups;
        /// each arrow press clears it.
        /// </summary>
        public bool errorLaunched;
        public TravAdjustPage() : base(true, "", false, "SLMPro")
        {
            InitializeComponent();


            viewModel = new TravAdjustPageViewModel();

            // Arrows start blocked; the picker handler unblocks them once a nonzero increment is
            // chosen.
            adjustmentInProcess = true;

            // Seeds the previous-reading strings so the first settle comparison has values to
            // compare against; a reading whose padded text equals these would count as a match.
            previousAngles.AZ = "500";
            previousAngles.SK = "500";
            previousAngles.EL = "500";
            elevationChange = 0;
            azimuthChange = 0;
            skewChange = 0;
        }

        /// <summary>
        /// Runs for each status update from the view model. While no error popup is up, a matching
        /// code in the ODU or error field ends the current command, re-enables the arrows through
        /// ResetGrid, closes any busy popup and shows a warning naming the outcome. Separately, a
        /// stow in progress finishes when the state code matches.
        /// </summary>
        private async void ViewModel_OnSendStatusToView(DisplayStatus status)
        {

            
            // errorLaunched keeps a second error code from pushing another warning until the next
            // arrow press clears the flag. The branch whose code is checked only on ODUStatus does
            // nothing. Because it comes before the later branches, an update carrying that ODU
            // code skips them even when ErrorStatus holds one of their codes.
            if (!errorLaunched)
            {
                // Either field can carry the code. The branches are checked in order and only the
                // first match runs.
                if (status.ODUStatus.Equals("10613") || status.ErrorStatus.Equals("10613"))
                {
                    errorLaunched = true;
                    commandInProgress = false;

                    // The empty catch lets the warning still be pushed when there was no busy
                    // popup to close.
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {
                        //do nothing if there is no popup to pop
                    }
                    ResetGrid();

                    WarningPopup warning = new WarningPopup(WarningType.Error, "The adjustment selected has been aborted by the ODU.", "Okay", this);
                    await PopupNavigation.Instance.PushAsync(warning, true);
                }
                else if (status.ODUStatus.Equals("10614"))
                {

                }
                else if (status.ODUStatus.Equals("10610") || status.ErrorStatus.Equals("10610"))
                {
                    // Same handling as the first branch, with ResetGrid before the pop. The order
                    // makes no difference here, since ResetGrid only sets the grid opacity and two
                    // flags.
                    errorLaunched = true;
                    commandInProgress = false;
                    ResetGrid();
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {
                        //do nothing if there is no popup to pop
                    }
                    WarningPopup warning = new WarningPopup(WarningType.Error, "The adjustment selected has been reported as idle by the ODU.", "Okay", this);
                    await PopupNavigation.Instance.PushAsync(warning, true);
                }
                else if (status.ODUStatus.Equals("10615") || status.ErrorStatus.Equals("10615"))
                {
                    errorLaunched = true;
                    commandInProgress = false;
                    ResetGrid();
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {
                        //do nothing if there is no popup to pop
                    }
                    WarningPopup warning = new WarningPopup(WarningType.Error, "The adjustment selected has been rejected by the ODU.", "Okay", this);
                    await PopupNavigation.Instance.PushAsync(warning, true);
                }
                else if (status.ODUStatus.Equals("10616") || status.ErrorStatus.Equals("10616"))
                {
                    errorLaunched = true;
                    commandInProgress = false;
                    ResetGrid();
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {
                        //do nothing if there is no popup to pop
                    }
                    WarningPopup warning = new WarningPopup(WarningType.Error, "The adjustment selected has timed out on the ODU.", "Okay", this);
                    await PopupNavigation.Instance.PushAsync(warning, true);
                }
                else if (status.ODUStatus.Equals("10617") || status.ErrorStatus.Equals("10617"))
                {
                    errorLaunched = true;
                    commandInProgress = false;
                    ResetGrid();
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {
                        //do nothing if there is no popup to pop
                    }
                    WarningPopup warning = new WarningPopup(WarningType.Error, "The adjustment selected has been reported as failed by the ODU.", "Okay", this);
                    await PopupNavigation.Instance.PushAsync(warning, true);
                }
                else if (status.ODUStatus.Equals("10612") || status.ErrorStatus.Equals("10612"))
                {
                    errorLaunched = true;
                    commandInProgress = false;
                    ResetGrid();
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {
                        //do nothing if there is no popup to pop
                    }
                    WarningPopup warning = new WarningPopup(WarningType.Error, "The adjustment selected has been aborted by the ODU. ", "Okay", this);
                    await PopupNavigation.Instance.PushAsync(warning, true);
                }
            }
            // This check runs even when an error branch ran above. Because stowIssued becomes true
            // only four seconds after the stow request, a matching state before then is ignored.
            if (stowIssued && status.StateStatus.Equals("10627"))
            {
                commandInProgress = false;
                try
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch
                {
                }
                // ResetGrid clears stowIssued, so later updates with the same state do nothing
                // more.
                ResetGrid();
            }
        }
        /// <summary>
        /// Runs for each angle reading. It pads the three angles to two-decimal text, captures the
        /// first reading as the originals, refreshes the New column and raises the safe-angle
        /// warning. While a command is in progress, it uses repeated identical readings to decide
        /// whether the move has finished, and that decision differs for a plain arrow move and for
        /// each step of the return-to-original sequence.
        /// </summary>
        private async void ViewModel_OnSendAnglesToView(Models.Dalvotra.Device.Traveler.CurrentAngles angles)
        {
            
            Console.WriteLine("Angles recieved at View");

            // The split below pads whatever text the format call returns to two decimals: "12"
            // becomes "12.00" and "12.5" becomes "12.50", while "12.345" is left alone. Consistent
            // padding keeps the strings comparable with previousAngles and keeps the labels
            // uniform.
            var azimuth = String.Format("{0:0.00}", angles.AZ);
            var azimuthSplit = azimuth.Split('.');

            if (azimuthSplit.Length.Equals(1))
            {
                azimuth += ".00";
            }
            else if (azimuthSplit.Length.Equals(2))
            {
                if (azimuthSplit[1].Length.Equals(1))
                {
                    azimuth += "0";
                }
            }

            var elevation = String.Format("{0:0.00}", angles.EL);
            var elevationSplit = elevation.Split('.');
            if (elevationSplit.Length.Equals(1))
            {
                elevation += ".00";
            }
            else if (elevationSplit.Length.Equals(2))
            {
                if (elevationSplit[1].Length.Equals(1))
                {
                    elevation += "0";
                }
            }
            var skew = String.Format("{0:0.00}", angles.SK);
            var skewSplit = skew.Split('.');

            if (skewSplit.Length.Equals(1))
            {
                skew += ".00";
            }
            else if (skewSplit.Length.Equals(2))
            {
                if (skewSplit[1].Length.Equals(1))
                {
                    skew += "0";
                }
            }
            // Only the first reading after the page is created becomes the Original values. A
            // failed parse leaves the matching number at 0.
            if (!initialAngles)
            {
                initialAngles = true;
                this.originalElevation.Text = elevation;
                this.originalAzimuth.Text = azimuth;
                this.originalSkew.Text = skew;
                double.TryParse(originalElevation.Text, out originalElevationInteger);
                double.TryParse(originalAzimuth.Text, out originalAzimuthInteger);
                double.TryParse(originalSkew.Text, out orignalSkewInteger);
            }
            // The New labels always take the latest reading; only elevation is parsed here, for
            // the safe-angle test.
            newElevation.Text = elevation;
            newAzimuth.Text = azimuth;
            newSkew.Text = skew;
            double.TryParse(newElevation.Text, out currentElevationInteger);
            

            // Outside 13 to 80 degrees: 12.99 or 80.01 triggers this branch, while exactly 13.00
            // or 80.00 does not.
            if(currentElevationInteger < 13 || currentElevationInteger > 80)
            {
                //safe angle alert
                if (!safeAngleAlert && !stowIssued)
                {
                    safeAngleAlert = true;
                    WarningPopup warning = new WarningPopup(WarningType.SafeAngle, "The unit is below the safe angle! Some movement commands " +
                                                                                    "will be ignored until the unit is above the safe angle.", "Adjust Anyway", this);
                    await PopupNavigation.Instance.PushAsync(warning, true);
                }
                


            }
            else
            {
                // Coming back into range rearms the warning and makes the return-to-original tap
                // usable again.
                safeAngleAlert = false;
            }

            // The settle test runs only while a command is active, but previousAngles is updated
            // at the end either way.
            if (commandInProgress)
            {


                // Compares the padded strings, so any change in the second decimal counts as
                // movement and restarts the count.
                if (previousAngles.AZ.Equals(azimuth) && previousAngles.EL.Equals((elevation)) && previousAngles.SK.Equals(skew))
                {
                    sameAngleCount++;
                }
                else
                {
                    sameAngleCount = 0;
                }

                // Three matches in a row means four identical readings, counting the one the first
                // match compares against. Example: with a command active, 30.00, 30.00, 30.00,
                // 30.00 after a differing value settles on the fourth.
                if (sameAngleCount >= 3)
                {
                    sameAngleCount = 0;
                    // checkAngle true means the return sequence is running; otherwise this is a
                    // plain arrow move and settling simply ends it.
                    if (checkAngle)
                    {
                        // Elevation step. The axis counts as back when the reading lies strictly
                        // within one degree of the original, so an original of 45.20 accepts 44.21
                        // through 46.19.
                        if (originalPositionStep.Equals(0))
                        {
                            // checkAngle stays false across the awaits below and is set again
                            // after them.
                            checkAngle = false;
                            float az = 0;
                            float.TryParse(newElevation.Text, out az);
                            if (az > (originalElevationInteger - 1) && az < (originalElevationInteger + 1))
                            {
                                // On a match, the code zeroes the elevation total, closes the
                                // elevation popup, and starts the azimuth step by sending the
                                // negated azimuth total.
                                elevationChange = 0;
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch { }
                                adjustmentInProcess = true;
                                returnToOriginal = true;
                                // Advances the sequence so the next settled reading checks
                                // azimuth.
                                originalPositionStep = 1;
                                arrowGrid.Opacity = 0.4;
                                float i = 0;
                                float.TryParse(newAzimuth.Text, out i);
                                viewModel.MoveMotor(Dalvotra.Models.Dalvotra.Device.Traveler.MotorMovement.Relative, Dalvotra.Models.Dalvotra.Device.Traveler.Motor.AZ, azimuthChange * -1);
                                PopupPage popupPage2 = new PopupPage(false);
                                popupPage2.setLabelText("Moving azimuth to original position...", true);
                                await PopupNavigation.Instance.PushAsync(popupPage2, true);
                                angleRetries = 0;
                                await Task.Delay(TimeSpan.FromSeconds(1));
                                commandInProgress = true;
                                checkAngle = true;
                            }
                            else
                            {
                                // A settled reading that is off target waits one second and counts
                                // a retry. The next check needs another three matching readings,
                                // because sameAngleCount was reset above.
                                await Task.Delay(TimeSpan.FromSeconds(1));
                                angleRetries++;
                                checkAngle = true;
                            }
                            // The sixth miss gives up: the sequence stops, the arrows are
                            // re-enabled and the popup closes. This axis and the later ones stay
                            // where they are, and their totals are kept.
                            if (angleRetries > 5)
                            {
                                angleRetries = 0;
                                returnToOriginal = false;
                                commandInProgress = false;
                                ResetGrid();
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch
                                {
                                    //do nothing if there is no popup to pop
                                }
                            }
                        }
                        else if (originalPositionStep.Equals(1))
                        {
                            // Azimuth step, using the same one-degree window. On a match it zeroes
                            // the azimuth total and sends the negated skew total.
                            checkAngle = false;
                            float az = 0;
                            float.TryParse(newAzimuth.Text, out az);
                            if (az > (originalAzimuthInteger - 1) && az < (originalAzimuthInteger + 1))
                            {
                                azimuthChange = 0;
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch
                                {

                                }
                                adjustmentInProcess = true;
                                returnToOriginal = true;
                                originalPositionStep = 2;
                                arrowGrid.Opacity = 0.4;
                                float i = 0;
                                float.TryParse(newSkew.Text, out i);
                                viewModel.MoveMotor(Dalvotra.Models.Dalvotra.Device.Traveler.MotorMovement.Relative, Dalvotra.Models.Dalvotra.Device.Traveler.Motor.SK, skewChange * -1);

                                PopupPage popupPage2 = new PopupPage(false);
                                popupPage2.setLabelText("Moving skew to original position...", true);
                                await PopupNavigation.Instance.PushAsync(popupPage2, true);


                                angleRetries = 0;
                                await Task.Delay(TimeSpan.FromSeconds(1));
                                commandInProgress = true;
                                checkAngle = true;
                            }
                            else
                            {
                                await Task.Delay(TimeSpan.FromSeconds(1));
                                angleRetries++;
                                checkAngle = true;
                            }
                            if (angleRetries > 5)
                            {
                                angleRetries = 0;
                                returnToOriginal = false;
                                commandInProgress = false;
                                ResetGrid();
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch
                                {
                                    //do nothing if there is no popup to pop
                                }
                            }
                        }
                        else if (originalPositionStep.Equals(2))
                        {
                            // Skew step. A match ends the whole sequence, clears every sequence
                            // flag and returns the page to normal arrow use.
                            checkAngle = false;
                            float az = 0;
                            float.TryParse(newSkew.Text, out az);
                            if (az > (orignalSkewInteger-1) && az < (orignalSkewInteger+1))
                            {
                                skewChange = 0;
                                commandInProgress = false;
                                returnToOriginal = false;
                                checkAngle = false;
                                angleRetries = 0;
                                ResetGrid();
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch
                                {
                                    //do nothing if there is no popup to pop
                                }
                            }
                            else
                            {
                                await Task.Delay(TimeSpan.FromSeconds(1));
                                angleRetries++;
                                checkAngle = true;
                            }
                            if (angleRetries > 5)
                            {
                                angleRetries = 0;
                                returnToOriginal = false;
                                commandInProgress = false;
                                ResetGrid();
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch
                                {
                                    //do nothing if there is no popup to pop
                                }
                            }
                        }

                    }
                    else
                    {
                        // Plain arrow move finished: stop tracking, re-enable the arrows and close
                        // the "Adjusting antenna..." popup.
                        commandInProgress = false;
                        ResetGrid();
                        try
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        catch
                        {
                            //do nothing if there is no popup to pop
                        }
                    }
                }
            }

            // Stored on every reading, even with no command active, so the first comparison after
            // a press already has the last value.
            previousAngles.AZ = azimuth;
            previousAngles.EL = elevation;
            previousAngles.SK = skew;
        }


        #region UI Setup / Navigation

        /// <summary>
        /// Locks the screen to portrait, swaps the background for plain white and rebuilds the
        /// page. The new status bar must exist before InitView places it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);

            this.BackgroundImageSource = null;
            this.BackgroundColor = Color.White;

            travAdjustStatusBar = new TravAdjustStatusBar();


            // IgnoreDisconnects runs before ObserveDisconnects here, while OnDisappearing calls
            // only IgnoreDisconnects.
            IgnoreDisconnects();
            ObserveDisconnects();
            InitView();
        }

        /// <summary>
        /// Removes the view model subscriptions that InitView added. Removing a new delegate works
        /// because delegates with the same target and method compare equal. Without this step, each
        /// reappearance would add another subscription and every reading would be handled once
        /// more.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IgnoreDisconnects();
            viewModel.OnSendAnglesToView -= new TravAdjustPageViewModel.SendAnglesToView(ViewModel_OnSendAnglesToView);
            viewModel.OnSendStatusToView -= new TravAdjustPageViewModel.SendStatusToView(ViewModel_OnSendStatusToView);
        }

        /// <summary>
        /// Builds the whole layout from scratch, wires the button, tap and picker handlers,
        /// subscribes to the view model events, and restores the Original labels if originals were
        /// captured earlier. Each call replaces every control, so text in earlier labels is not
        /// carried over except through the stored numbers.
        /// </summary>
        private void InitView()
        {
            travAdjustStatusBar.Margin = new Thickness(0);
            travAdjustStatusBar.Padding = new Thickness(10, 0, 10, 0);
            travAdjustBottomControlView = new TravAdjustBottomControlView();

            


          
            // Star rows of .2, .7 and .1 split the height 20/70/10 percent among the status bar,
            // the content and the bottom controls.
            pageGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{Height = new GridLength(.2,GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(.7,GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(.1,GridUnitType.Star)},
                   


                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star) },

                },
                ColumnSpacing = 10,
                RowSpacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            // Content grid: the arrow pad gets 60 percent, the angle table 20 and the increment
            // picker 20.
            var grid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
               
                




            };
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.6, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.2, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // A 3x3 pad that starts dimmed at 0.4 until an increment is chosen.
            arrowGrid = new Grid()

                {

                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Opacity = .4,
                };
                arrowGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.33, GridUnitType.Star) });
                arrowGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.33, GridUnitType.Star) });
                arrowGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.33, GridUnitType.Star) });
                arrowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.33, GridUnitType.Star) });
                arrowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.33, GridUnitType.Star) });
                arrowGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.33, GridUnitType.Star) });
            // Three-row wrappers (.2/.6/.2) that center a diagonal skew arrow in a corner cell of
            // the pad.
            var upLeftGrid = new Grid()

            {

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                



            };
            upLeftGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.2, GridUnitType.Star) });
            upLeftGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.6, GridUnitType.Star) });
            upLeftGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.2, GridUnitType.Star) });
            var leftGrid = new Grid()

            {

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                
               



            };
            leftGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.2, GridUnitType.Star) });
            leftGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.6, GridUnitType.Star) });
            leftGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.2, GridUnitType.Star) });
            //Elevation
            var upArrow = new ImageButton()
            {
                Source = ImageSource.FromResource("Dalvotra.images.Arrow.png"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Aspect = Aspect.AspectFit,
                ClassId = "0"

            };
            //Azimuth
            var rightArrow = new ImageButton()
            {
                Source = ImageSource.FromResource("Dalvotra.images.Arrow.png"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                ClassId = "1",
                Rotation = -90

            };
            var leftArrow = new ImageButton()
            {
                Source = ImageSource.FromResource("Dalvotra.images.Arrow.png"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                ClassId = "2",
                Rotation = 90,

            };
            var downArrow = new ImageButton()
            {
                Source = ImageSource.FromResource("Dalvotra.images.Arrow.png"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit,
                ClassId = "3",
                Rotation = 180

            };
            //Skew
            var uprightArrow = new ImageButton()
            {
                Source = ImageSource.FromResource("Dalvotra.images.Arrow45.png"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                ClassId = "4",

            };
            // RotationY 180 mirrors the same diagonal image. The ClassId of each button selects
            // its case in AdjustGridPressed: "0" raises elevation and "3" lowers it, "1" and "2"
            // move azimuth down and up, and "4" and "5" move skew down and up.
            var upleftArrow = new ImageButton()
            {
                Source = ImageSource.FromResource("Dalvotra.images.Arrow45.png"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                ClassId = "5",
                RotationY = 180,

            };
            // Grid.Children.Add takes the column and then the row, so each diagonal arrow sits in
            // the middle row of its wrapper.
            leftGrid.Children.Add(uprightArrow, 0, 1);
            upLeftGrid.Children.Add(upleftArrow, 0, 1);



            // Top row: the mirrored skew arrow, elevation up, and the other skew arrow. Middle
            // row: rightArrow in column 0 and leftArrow in column 2. Bottom center: elevation
            // down.
            arrowGrid.Children.Add(upLeftGrid, 0, 0);

            arrowGrid.Children.Add(upArrow, 1, 0);

            arrowGrid.Children.Add(leftGrid, 2, 0);
            arrowGrid.Children.Add(rightArrow, 0, 1);
            arrowGrid.Children.Add(leftArrow, 2, 1);
            arrowGrid.Children.Add(downArrow, 1, 2);
            // Four rows (a header plus one per axis) and columns of .4/.3/.3 for the axis name,
            // Original and New.
            var angleGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                
            };
            angleGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.25, GridUnitType.Star) });
            angleGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.25, GridUnitType.Star) });
            angleGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.25, GridUnitType.Star) });
            angleGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.25, GridUnitType.Star) });
            angleGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.4, GridUnitType.Star) });
            angleGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.3, GridUnitType.Star) });
            angleGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.3, GridUnitType.Star) });
            SizableFontLabel elevation = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Elevation",
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),
                FontSize = App.fontSize-4,
                
            };
            SizableFontLabel azimuth = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Azimuth",
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),

                FontSize = App.fontSize-4
,
                
            };
            SizableFontLabel skew = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Skew",
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),

                FontSize = App.fontSize-4,
                
            };
            SizableFontLabel newlabel = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "New",
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),

                FontSize = App.fontSize-5,
                
            };
            SizableFontLabel originallabel = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Original",
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),

                FontSize = App.fontSize-5,
                
            };
            // The Original labels start empty and get text from the first reading or from the
            // block at the end of this method.
            originalElevation = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,

                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),

                FontSize = App.fontSize-4

,
                
            };
            originalAzimuth = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,

                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),

                FontSize = App.fontSize-4

,
                
            };
            originalSkew = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,

                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),

                FontSize = App.fontSize-4

,
                
            };
            // The New labels show "--" until a reading arrives.
            newElevation = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "--",
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),

                FontSize = App.fontSize-4

,
                
            };
            // The current values start from the stored originals, which hold 750 until the first
            // reading.
            currentElevationInteger = originalElevationInteger;
            newAzimuth = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "--",
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),

                FontSize = App.fontSize-4,
                
            };
            currentAzimuthInteger = originalAzimuthInteger;

            newSkew = new SizableFontLabel()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "--",
                NamedFontSize = NamedSize.Body,
                Margin = new Thickness(0, 2, 0, 0),

                FontSize = App.fontSize-4,
                
            };               
              currentSkewInteger = orignalSkewInteger;
            angleGrid.Children.Add(originallabel, 1, 0);
            angleGrid.Children.Add(newlabel, 2, 0);

            angleGrid.Children.Add(elevation, 0, 1);
            angleGrid.Children.Add(azimuth, 0, 2);
            angleGrid.Children.Add(skew, 0, 3);
            angleGrid.Children.Add(originalElevation, 1, 1);
            angleGrid.Children.Add(originalAzimuth, 1, 2);
            angleGrid.Children.Add(originalSkew, 1, 3);
            angleGrid.Children.Add(newElevation, 2, 1);
            angleGrid.Children.Add(newAzimuth, 2, 2);
            angleGrid.Children.Add(newSkew, 2, 3);

            StackLayout pickerStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            
            Grid pickerContainer = new Grid()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,

            };

            pickerContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.85, GridUnitType.Star) });
            pickerContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(.15, GridUnitType.Star) });


            IncrementPicker = new Picker()
            {
                FontSize = App.fontSize-4,
                Title = "Select movement increment in degrees",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15,0,15,0),
                SelectedItem = "0",
                
            };

            SizableFontLabel title = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = Color.Black,
                MaxLines = 1,
                FontSize = App.fontSize-4,
                Text = "Select movement increment in degrees",
                
            };
            // The picker takes the title label's font size so both read the same.
            double fontsize = title.FontSize;
            IncrementPicker.FontSize = fontsize;
            IncrementPicker.SelectedIndexChanged += IncrementPicker_SelectedIndexChanged;

            SizableFontLabel originalTap = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = DalvotraColors.DalvotraBlue(),
                TextDecorations = TextDecorations.Underline,
                MaxLines = 3,
                FontSize = App.fontSize-4,
                Text = "Go back to original position?",
            };
            TapGestureRecognizer originalTapRecognizer = new TapGestureRecognizer();
            originalTapRecognizer.Tapped += OriginalTapGesture_Tapped;
            originalTap.GestureRecognizers.Add(originalTapRecognizer);
            // Step sizes in degrees. The handler ignores "0", so choosing it changes nothing.
            IncrementPicker.ItemsSource = new List<String>()
            {
                "0",
                "0.1",
                "0.5",
                "1",
                "5",
                "10",
            };
            // The handler is detached while the selection is restored from incrementValue, so a
            // rebuild does not change adjustmentInProcess or incrementValue. The ToString text
            // must match a list entry: 0.5 gives "0.5" at index 2. A value that is not found gives
            // IndexOf -1 and falls back to index 0.
            IncrementPicker.SelectedIndexChanged -= IncrementPicker_SelectedIndexChanged;
            IncrementPicker.SelectedIndex = Math.Max(0, IncrementPicker.ItemsSource.IndexOf(incrementValue.ToString()));
            IncrementPicker.SelectedIndexChanged += IncrementPicker_SelectedIndexChanged;
            // After a rebuild, the arrows look active only if a nonzero increment was kept and no
            // move is running.
            if (IncrementPicker.SelectedIndex > 0 && !adjustmentInProcess)
            {
                arrowGrid.Opacity = 1;
            }

            pickerContainer.Children.Add(title, 0, 0);
            pickerContainer.Children.Add(IncrementPicker, 1, 0);
            pickerStack.Children.Add(pickerContainer);
            pickerStack.Children.Add(originalTap);
            grid.Children.Add(arrowGrid, 0, 0);
            grid.Children.Add(angleGrid, 0, 1);
            grid.Children.Add(pickerStack, 0, 2);

            pageGrid.Children.Add(travAdjustStatusBar, 0, 0);
            pageGrid.Children.Add(grid, 0, 1);
            pageGrid.Children.Add(travAdjustBottomControlView, 0, 2);


            

            // containerView comes from the base page, and its content is replaced by the new
            // layout on every call.
            containerView.Margin = new Thickness(0);
            containerView.Padding = new Thickness(0);
            containerView.Content = pageGrid;
            // Each call creates fresh buttons and a fresh bottom view, so these subscriptions do
            // not pile up. The view model events below are the exception, and OnDisappearing
            // removes them.
            travAdjustBottomControlView.OnStowAdjustPressed += StowButtonPressed;
            upArrow.Clicked += AdjustGridPressed;
            rightArrow.Clicked += AdjustGridPressed;
            downArrow.Clicked += AdjustGridPressed;
            leftArrow.Clicked += AdjustGridPressed;
            upleftArrow.Clicked += AdjustGridPressed;
            uprightArrow.Clicked += AdjustGridPressed;


            viewModel.OnSendAnglesToView += ViewModel_OnSendAnglesToView;
            viewModel.OnSendStatusToView += ViewModel_OnSendStatusToView;
            // Any original that differs from its starting 750 means a reading was captured before,
            // so the rebuilt Original labels are refilled from the numbers. ToString does not pad
            // here, so 45.2 shows as "45.2".
            if (!originalAzimuthInteger.Equals(750) || !originalElevationInteger.Equals(750) || !orignalSkewInteger.Equals(750))
            {
                originalElevation.Text = originalElevationInteger.ToString();
                originalAzimuth.Text = originalAzimuthInteger.ToString();
                originalSkew.Text = orignalSkewInteger.ToString();
            }
        }

        /// <summary>
        /// Starts the return-to-original sequence at the elevation step. It is ignored while the
        /// previous tap is still debounced or while the safe-angle warning is active;
        /// adjustmentInProcess is not checked.
        /// </summary>
        private async void OriginalTapGesture_Tapped(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                if (!safeAngleAlert)
                {
                    ButtonClicked = true;
                    adjustmentInProcess = true;
                    returnToOriginal = true;
                    originalPositionStep = 0;
                    arrowGrid.Opacity = 0.4;
                    float el = 0;
                    float.TryParse(newElevation.Text, out el);
                    // Sends the negated elevation total. After presses totalling +1.5 it moves
                    // -1.5, and a total of 0 still sends a zero move.
                    viewModel.MoveMotor(Dalvotra.Models.Dalvotra.Device.Traveler.MotorMovement.Relative, Dalvotra.Models.Dalvotra.Device.Traveler.Motor.EL, elevationChange * -1);
                    PopupPage popupPage2 = new PopupPage(false);
                    popupPage2.setLabelText("Moving elevation to original position...", true);
                    await PopupNavigation.Instance.PushAsync(popupPage2, true);
                    // The settle test for this step is armed only after a two-second wait.
                    // checkAngle set here makes a settled reading check elevation instead of just
                    // ending the command.
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    checkAngle = true;
                    commandInProgress = true;
                    // ClickButtonAgain returns false, so the timer fires once and clears the
                    // debounce about a second later.
                    Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
                }
            }
        }
        /// <summary>
        /// Timer callback that clears the debounce and returns false so Device.StartTimer does not
        /// run it again.
        /// </summary>
        public bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }
        /// <summary>
        /// Puts the page back into accepting arrow presses: full opacity, stow finished and no move
        /// running. It leaves commandInProgress alone, so callers clear that themselves.
        /// </summary>
        public bool ResetGrid()
        {

            arrowGrid.Opacity = 1;
            stowIssued = false;
            adjustmentInProcess = false;
            return false;

        }
        /// <summary>
        /// Ignored while a move is running. Each case sends one relative move of incrementValue on
        /// its axis, adds the signed step to that axis total and shows a busy popup. After one
        /// second it arms the settle test and rearms the error popup.
        /// </summary>
        private async void AdjustGridPressed(object sender, EventArgs e)
        {
            if (!adjustmentInProcess)
            {
                
                double tempInt = 0;
                // Only the six arrow ImageButtons are wired to this handler; an unknown ClassId
                // falls to default and does nothing.
                switch ((sender as ImageButton).ClassId)
                {
                    case "0":
                        //+el

                        adjustmentInProcess = true;
                        arrowGrid.Opacity = 0.4;
                        // Example: an increment of 0.5 on a zero total makes elevationChange 0.5,
                        // and another press makes it 1.0.
                        viewModel.MoveMotor(MotorMovement.Relative, Motor.EL, incrementValue);
                        tempInt = elevationChange + incrementValue;
                        elevationChange = tempInt;
                        PopupPage popupPage = new PopupPage(false);
                        popupPage.setLabelText("Adjusting antenna...", true);
                        await PopupNavigation.Instance.PushAsync(popupPage, true);
                        // commandInProgress is armed only after this second, so readings before it
                        // are not checked for settling. errorLaunched is cleared so that a failure
                        // of this move can show its warning.
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        commandInProgress = true;
                        errorLaunched = false;
                        break;

                    case "1":
                        //-az
                        adjustmentInProcess = true;
                        arrowGrid.Opacity = 0.4;
                        // Negative azimuth lowers the total by the increment. A total of 5
                        // followed by a 1-degree press here leaves 4.
                        viewModel.MoveMotor(MotorMovement.Relative, Motor.AZ, incrementValue * -1);
                        tempInt = azimuthChange - incrementValue;
                        azimuthChange = tempInt;
                        PopupPage popupPage2 = new PopupPage(false);
                        popupPage2.setLabelText("Adjusting antenna...", true);
                        await PopupNavigation.Instance.PushAsync(popupPage2, true);
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        commandInProgress = true;
                        errorLaunched = false;
                        break;
                    case "2":
                        //+az
                        adjustmentInProcess = true;
                        arrowGrid.Opacity = 0.4;
                        viewModel.MoveMotor(MotorMovement.Relative, Motor.AZ, incrementValue);
                        tempInt = azimuthChange + incrementValue;
                        azimuthChange = tempInt;
                        PopupPage popupPage3 = new PopupPage(false);
                        popupPage3.setLabelText("Adjusting antenna...", true);
                        await PopupNavigation.Instance.PushAsync(popupPage3, true);
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        commandInProgress = true;
                        errorLaunched = false;
                        break;
                    case "3":
                        //-el

                        adjustmentInProcess = true;
                        arrowGrid.Opacity = 0.4;
                        viewModel.MoveMotor(MotorMovement.Relative, Motor.EL, incrementValue * -1);
                        tempInt = elevationChange - incrementValue;
                        elevationChange = tempInt;
                        PopupPage popupPage4 = new PopupPage(false);
                        popupPage4.setLabelText("Adjusting antenna...", true);
                        await PopupNavigation.Instance.PushAsync(popupPage4, true);
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        commandInProgress = true;
                        errorLaunched = false;
                        break;
                    case "4":
                        //-sk
                        adjustmentInProcess = true;
                        arrowGrid.Opacity = 0.4;
                        viewModel.MoveMotor(MotorMovement.Relative, Motor.SK, incrementValue * -1);
                        tempInt = skewChange - incrementValue;
                        skewChange = tempInt;
                        PopupPage popupPage5 = new PopupPage(false);
                        popupPage5.setLabelText("Adjusting antenna...", true);
                        await PopupNavigation.Instance.PushAsync(popupPage5, true);
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        commandInProgress = true;
                        errorLaunched = false;
                        break;
                    case "5":
                        //+sk

                        adjustmentInProcess = true;
                        arrowGrid.Opacity = 0.4;
                        viewModel.MoveMotor(MotorMovement.Relative, Motor.SK, incrementValue);
                        tempInt = skewChange + incrementValue;
                        skewChange = tempInt;
                        PopupPage popupPage6 = new PopupPage(false);
                        popupPage6.setLabelText("Adjusting antenna...", true);
                        await PopupNavigation.Instance.PushAsync(popupPage6, true);
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        commandInProgress = true;
                        errorLaunched = false;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// A nonzero choice unblocks the arrows and sets the step. No selection (index -1) and "0"
        /// are ignored.
        /// </summary>
        private void IncrementPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (IncrementPicker.SelectedIndex != -1 && !(IncrementPicker.SelectedItem.ToString().Equals("0")))
            {
                arrowGrid.Opacity = 1;
                adjustmentInProcess = false;
                // A failed parse would set incrementValue to 0.
                double.TryParse(IncrementPicker.SelectedItem.ToString(), out incrementValue);
            }
        }

        /// <summary>
        /// Starts a stow and shows a "Stowing..." popup. Only after four seconds does it set
        /// stowIssued, which lets the status handler close the popup when the stow state code
        /// arrives and keeps the safe-angle warning from appearing.
        /// </summary>
        public async void StowButtonPressed()
        {

            viewModel.StartStow();
            PopupPage popupPage2 = new PopupPage(false);
            popupPage2.setLabelText("Stowing...", true);
            await PopupNavigation.Instance.PushAsync(popupPage2, true);
            await Task.Delay(TimeSpan.FromSeconds(4));
            stowIssued = true;

        }

        /// <summary>
        /// Stores the given view and rebuilds the layout. InitView creates new controls and
        /// subscribes the view model events again.
        /// </summary>
        public void AddPageContent(ContentView content)
        {
            pageSpecificContent = content;
            InitView();
        }
        #endregion

        
    }
}
