/*
 * Runs a firmware update page in which one button steps through checking for an update, preparing
 * it and starting it, with each click's effect chosen by currentState. Button_Clicked calls into
 * the view model; CheckForUpdates' callback and the OnReadyToStart event move currentState
 * forward, and OnUpdatedOTACompletion passes percentages to the progress bar. The constructor
 * subscribes to the view model once, while InitView rebuilds the controls on every appearance, so
 * the handlers act on whichever controls were built last.
 */
using System;
using Dalvotra.SmartWaveViewModels;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalvotra.CustomViews.Components;
using Dalvotra.ViewModels;

namespace Dalvotra.SmartWaveViews {

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SWSoftwareUpdatePage : WGStandardPage {

		/// <summary>
		/// CheckForUpdates is the first member and so the default value, which means a new page
		/// starts by offering a check.
		/// </summary>
		enum ViewState {
            CheckForUpdates,
            NoUpdatesAvailable,
            UpdateAvailable,
            PrepareUpdate,
            BeginUpdate,
            Updating,
            UpdateCompleted
        }

        ViewState currentState;
		SWOTAViewModel swOtaViewModel;

		SizableFontLabel currentFirmwareVersionLabel;
		SizableFontLabel updateStatusLabel;
		LinearProgressIndicator fwUpdateProgress;
		Button button;


		public SWSoftwareUpdatePage () : base(true, "Firmware Update", false, "SLMPro") {
			swOtaViewModel = new SWOTAViewModel ();
			InitializeComponent ();
			IgnoreDisconnects ();
			QuickPointBasePage.canDisplayBoardIssue = false;
            swOtaViewModel.OnUpdatedOTACompletion += SwOtaViewModel_OnUpdatedOTACompletion;
            swOtaViewModel.OnReadyToStart += SwOtaViewModel_OnReadyToStart;
        }

		/// <summary>
		/// Passes the percentage unchanged to the progress bar built by the latest InitView call.
		/// </summary>
		void SwOtaViewModel_OnUpdatedOTACompletion (int percentComlete) {
            fwUpdateProgress.UpdateProgress(percentComlete);
        }

		/// <summary>
		/// Raised after the first StartUpdate call, which was made from UpdateAvailable. It moves
		/// PrepareUpdate to BeginUpdate, so the next click calls StartUpdate a second time to run
		/// the update.
		/// </summary>
		void SwOtaViewModel_OnReadyToStart () {
            button.Text = "Begin Update";
            updateStatusLabel.Text = "Ready to start";
            currentState = ViewState.BeginUpdate;
        }

		protected override void OnAppearing () {
			base.OnAppearing ();
            // Called on every appearance, so the controls are rebuilt and the button text is set
            // again to match currentState, which keeps its last value, and the view model
            // keeps its handlers from the constructor.
            InitView();
            // Only these two states get their text back. For any other state, the InitView
            // defaults remain: "Check for Updates" and an empty status.
            if (currentState == ViewState.UpdateAvailable) {
                updateStatusLabel.Text = "Update Available";
                button.Text = "Prepare to Update";
            } else if (currentState == ViewState.BeginUpdate) {
                updateStatusLabel.Text = "Ready to start";
                button.Text = "Begin Update";
            }
		}

		void InitView () {
            currentFirmwareVersionLabel = new SizableFontLabel {
                Text = "Current Firmware Version\n " + swOtaViewModel.FwVersion(),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = DalvotraColors.DalvotraGray(),
                MaxLines = 2,
                BackgroundColor = Color.White,
                FontSizeFactor = 1.5,
            };

            updateStatusLabel = new SizableFontLabel {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                FontSizeFactor = 1.5,
            };

            // A new indicator starting at 0 is made on each appearance, so the bar shows 0 until
            // the next progress event arrives.
            fwUpdateProgress = new LinearProgressIndicator(0);

			button = new Button {
				Text = "Check for Updates",
				BackgroundColor = DalvotraColors.DalvotraBlue(),
				TextColor = Color.White,
				CornerRadius = 5,
				Margin = new Thickness(5),
            };

			button.Clicked += Button_Clicked;

			// The star weights 0.1, 0.1, 0.3, 0.4 and 0.1 add up to 1, so each row takes that
			// fraction of the height. Row 3, at 0.4, holds no child and only separates the status
			// text from the button.
			Grid grid = new Grid {
				RowDefinitions = {
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) },
				},
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            grid.Children.Add(currentFirmwareVersionLabel, 0, 0);
            grid.Children.Add(fwUpdateProgress, 0, 1);
            grid.Children.Add(updateStatusLabel, 0, 2);
			grid.Children.Add(button, 0, 4);

			// Replacing the content drops the controls from the previous appearance.
			containerView.Content = grid;
		}

        void CheckForUpdates () {
            // When no update is found, the button text is left unchanged and the state becomes
            // NoUpdatesAvailable, so the next click checks again.
            swOtaViewModel.CheckForUpdate((updateAvailable) => {
                if (updateAvailable) {
                    updateStatusLabel.Text = "Update Available";
                    currentState = ViewState.UpdateAvailable;
                    button.Text = "Prepare to Update";
                } else {
                    updateStatusLabel.Text = "No Updates Available";
                    currentState = ViewState.NoUpdatesAvailable;
                }
            });
		}

		void Button_Clicked (object sender, EventArgs e) {
            switch (currentState) {
                case ViewState.CheckForUpdates:
					// Only the first check shows this text. A re-check from NoUpdatesAvailable
					// keeps "No Updates Available" until the callback arrives.
					updateStatusLabel.Text = "Checking for updates....";
                    CheckForUpdates();
					break;
                case ViewState.NoUpdatesAvailable:
                    CheckForUpdates();
                    break;
                case ViewState.UpdateAvailable:
                    // This first call prepares the update. The state then waits in PrepareUpdate,
                    // where clicks do nothing, until OnReadyToStart is raised.
                    swOtaViewModel.StartUpdate();
                    updateStatusLabel.Text = "Preparing update. When update is complete, please close the app for all updates to take effect.";
                    currentState = ViewState.PrepareUpdate;
                    break;
                case ViewState.BeginUpdate:
                    swOtaViewModel.StartUpdate();
                    updateStatusLabel.Text = "Update in progress";
                    // Hiding the button prevents any further clicks during the update; the
                    // Updating case would ignore them anyway.
                    button.IsVisible = false;
                    currentState = ViewState.Updating;
                    break;
                // In these states a click has no effect.
                case ViewState.PrepareUpdate:
                    break;
                case ViewState.Updating:
                    break;
                case ViewState.UpdateCompleted:
                    break;
                default:
                    break;
            }
		}
	}
}
