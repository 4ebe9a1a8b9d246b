/*
 * Shows a live signal-to-noise reading for one tower and turns it into a beeping tone whose rate
 * follows the signal. Each time the page appears it creates a fresh SWSingleChannelPageViewModel,
 * builds the view and subscribes a delegate to the view model's channel-signal event. Disappearing
 * reverses this: it unsubscribes, tears the view model down and disables the tone. The delegate
 * updates the bar and dB label, then averages readings in windows of 50 and compares each window's
 * average with the first window's average to set the tone rate. When the device has a boost
 * function, the Next button waits for the boost status before it pushes the success page.
 */
using System;
using System.Threading.Tasks;
using Dalvotra.Models;
using Dalvotra.Models.Audio;
using Dalvotra.Models.TowerData;
using Dalvotra.SmartWaveViewModels;
using Dalvotra.CustomViews.ViewCells;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.SmartWaveViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SWFineTuneSingleChannelPage : QuickPointBasePage
    {
        /// <summary>
        /// Tower passed in by the caller. It seeds each new view model and is the binding context
        /// of the detail card at the top of the page.
        /// </summary>
        Tower selectedTower;
        /// <summary>
        /// Replaced on every OnAppearing. OnDisappearing unsubscribes from this same instance,
        /// because nothing replaces it until the page appears again.
        /// </summary>
        SWSingleChannelPageViewModel viewModel;
        BoostViewModel boostViewModel;

        SignalView signalLevel;
        /// <summary>
        /// Kept in a field so OnDisappearing removes exactly the delegate that SetupDelegation
        /// added.
        /// </summary>
        UpdatedChannelSignal signalLevelDelegate;

        CustomViews.Components.SizableFontLabel digitalSignalLevel;

        /// <summary>
        /// Rate given when a window's average equals baseSignal. Each computed rate is this value
        /// plus the relative drop of the average below baseSignal.
        /// </summary>
        double baseRate = 1.0;
        /// <summary>
        /// Reference level, set to the average of the first complete window. It stays null until
        /// then, and OnAppearing does not reset it, so it lasts for the life of this page instance,
        /// as do the counters below.
        /// </summary>
        double? baseSignal = null;

        /// <summary>
        /// signalSample counts the readings summed into averagedSignal in the current window.
        /// numberSamples is the window size that triggers a rate evaluation.
        /// </summary>
        int signalSample = 0;
        double averagedSignal = 0;
        int numberSamples = 50;

        public SWFineTuneSingleChannelPage(Tower selectedTower) : base(StatusStyle.None, CustomViews.QuickPoint.QuickPointBottomControlView.BottomControlStyle.NavNoMapListButton)
        {
            this.selectedTower = selectedTower;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            Console.WriteLine("SingleChannelPageDidAppear");
            base.OnAppearing();

            ObserveDisconnects();

            // Created and set up before SetupDelegation runs, because SetupDelegation subscribes
            // to its event.
            viewModel = new SWSingleChannelPageViewModel(selectedTower);
            viewModel.Setup();
            boostViewModel = new BoostViewModel();

            // Must run before SetupDelegation and before the lines below, because it creates
            // signalLevel and digitalSignalLevel, which both of them use.
            InitView();
            SetupDelegation();

            //initial signal, do not remove
            signalLevel.UpdateSignal(0);
            // Replaces the 20dB text set in InitView until the first reading under 50 arrives.
            digitalSignalLevel.Text = "-- dB";
            // Sets the shared tone back to baseRate, whatever rate it was last given.
            VariableRateAudioToneManager.Instance.UpdateRate(1.0);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IgnoreDisconnects();

            VariableRateAudioToneManager.Instance.Disable();

            // Unsubscribing before Teardown stops readings from this view model from reaching a
            // page that has left the screen.
            viewModel.OnUpdatedChannelSignal -= signalLevelDelegate;
            viewModel.Teardown();
        }

        private void SetupDelegation()
        {
            // Runs for each reading the view model reports.
            signalLevelDelegate = new UpdatedChannelSignal(delegate (int signal)
            {

                // Readings of 50 or more leave the bar and label unchanged, yet they still enter
                // the window sum below.
                if (signal < 50)
                {
                    Console.WriteLine("Updated Signal Level");
                    signalLevel.UpdateSignal(signal);
                    digitalSignalLevel.Text = String.Format("{0}dB", signal);
                }

                // The else branch sums 50 readings. The 51st call triggers the evaluation, and its
                // reading is only compared with baseSignal, not added to the sum, before both
                // counters reset.
                if(signalSample == numberSamples)
                {
                    //Audio Changes

                    if (baseSignal == null){ baseSignal = averagedSignal / numberSamples; }

                    // The first evaluation sets baseSignal to that window's own average, so its
                    // rate is exactly baseRate. Later, with baseSignal 20 and a window average of
                    // 15, the rate is 1 + (20 - 15) / 20 = 1.25. With an average of 25 it is 1 +
                    // (20 - 25) / 20 = 0.75. Lower averages therefore give faster beeps.
                    if(baseSignal > signal)
                    {
                        var newRate = baseRate + ((baseSignal - (averagedSignal / numberSamples)) / baseSignal);
                        Console.WriteLine(string.Format("New beep rate {0}",newRate));
                        // The cast unwraps the nullable result. It is non-null here because
                        // baseSignal was assigned just above.
                        VariableRateAudioToneManager.Instance.UpdateRate((double)newRate);
                    }
                    else if(baseSignal < signal)
                    {
                        // Same formula as the branch above. The two comparisons only decide
                        // whether an update happens at all, and no update happens when the
                        // triggering reading equals baseSignal exactly.
                        var newRate = baseRate + ((baseSignal - (averagedSignal / numberSamples)) / baseSignal);
                        Console.WriteLine(string.Format("New beep rate {0}", newRate));
                        VariableRateAudioToneManager.Instance.UpdateRate((double)newRate);
                    }
                    averagedSignal = 0;
                    signalSample = 0;
                }
                else
                {
                    averagedSignal = averagedSignal + signal;
                    signalSample += 1;
                }

            });
            viewModel.OnUpdatedChannelSignal += signalLevelDelegate;
        }

        /// <summary>
        /// Builds the page body. The top fifth holds a framed tower detail card. Below it sits a
        /// four-row indicator with the SNR label and dB value, the signal bar, a hint and the help
        /// button. The whole body is then handed to AddPageContent.
        /// </summary>
        void InitView()
        {
            StackLayout signalSection = new StackLayout()
            {
                Margin = new Thickness(10, 20, 10, 0),
                Orientation = StackOrientation.Vertical
            };

            Grid dataSection = new Grid()
            {
                Margin = new Thickness(0, 30, 0, 30),
                BackgroundColor = Color.White
            };
            dataSection.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            dataSection.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            dataSection.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Grid mainIndicator = new Grid()
            {
                Margin = new Thickness(0, 30, 0, 30),
                BackgroundColor = Color.White,
                RowSpacing = 0
            };
            mainIndicator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainIndicator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainIndicator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainIndicator.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainIndicator.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            Grid innerSignalSection = new Grid()
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 20
            };

            // The 0.2 to 0.8 star split gives the detail card a fifth of the height and the
            // indicator the rest.
            innerSignalSection.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            innerSignalSection.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) });
            innerSignalSection.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            var deviceData = new CustomViews.ViewCells.SingleChannelDetailViewSimple()
            {
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The card binds to the tower itself, not to the view model.
            deviceData.BindingContext = selectedTower;

            signalLevel = new CustomViews.ViewCells.SignalView(20, false, true)
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };

            StackLayout signalLabelStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };

            signalLabelStack.VerticalOptions = LayoutOptions.Center;
            signalLabelStack.HorizontalOptions = LayoutOptions.Center;
            signalLabelStack.BackgroundColor = Color.White;

            Label speedLabel = new CustomViews.Components.SizableFontLabel
            {
                Text = "Signal (SNR)",
                NamedFontSize = NamedSize.Default,
                FontSizeFactor = 1.25,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = DalvotraColors.DalvotraBlue()
            };

            // Kept in a field so the signal delegate can rewrite its text.
            digitalSignalLevel = new CustomViews.Components.SizableFontLabel
            {
                Text = "20dB",
                NamedFontSize = NamedSize.Default,
                FontSizeFactor = 2.5,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center
            };

            signalLabelStack.Children.Add(speedLabel);
            signalLabelStack.Children.Add(digitalSignalLevel);

            mainIndicator.Children.Add(signalLabelStack, 0, 0);
            mainIndicator.Children.Add(signalLevel, 0, 1);

            Label message = new Label()
            {
                Text = "The higher the SNR the better",
                FontAttributes = FontAttributes.Italic,
                HorizontalTextAlignment = TextAlignment.Center
            };

            mainIndicator.Children.Add(message, 0, 2);

            ContentView infoContainer = new ContentView()
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                BackgroundColor = Color.White
            };

            // The -5 horizontal margin cancels the 5 padding on each side, so the card content
            // keeps its position while the border is drawn outside it.
            var border = new Frame()
            {
                Padding = new Thickness(5, 0, 5, 0),
                Margin = new Thickness(-5,0,-5,0),
                BorderColor = DalvotraColors.DalvotraBlue(),
                HasShadow = false,
                Content = deviceData
            };

            var faqButton = new Button()
            {
                Text = "Having Trouble?",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent
            };
            // Opens the tips through the base page's ShowTips.
            faqButton.Clicked += HelpButton_Clicked;
            mainIndicator.Children.Add(faqButton, 0, 3);

            innerSignalSection.Children.Add(border, 0, 0);
            innerSignalSection.Children.Add(mainIndicator, 0, 1);
            infoContainer.Content = innerSignalSection;

            AddPageContent(infoContainer);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        private void HelpButton_Clicked(object sender, EventArgs e)
        {
            ShowTips();
        }

        /// <summary>
        /// Back and the map-list button both run the base handling and then pop this page.
        /// </summary>
        public override void BottomControlBackButtonPressed()
        {
            base.BottomControlBackButtonPressed();
            Navigation.PopAsync();
        }

        public override void MapListButtonPressed()
        {
            base.MapListButtonPressed();
            Navigation.PopAsync();
        }

        /// <summary>
        /// Declared async void, so the caller does not wait for the 500 ms delay, the boost status
        /// or the push.
        /// </summary>
        public override async void NextButtonPressed()
        {
            base.NextButtonPressed();

            await Task.Delay(TimeSpan.FromMilliseconds(500));

            if (hasBoostFunction)
            {
                // Reset the sentinel before requesting status, so an answer that comes at once is
                // kept; the loop then polls once per second until the value changes. If it never
                // changes, the loop never ends and no page is pushed.
                boostViewModel.boostEnabled = "N/A";
                boostViewModel.GoGetStatus();
                string boostStatus = boostViewModel.boostEnabled;
                while (boostStatus.Equals("N/A"))
                {
                    await Task.Delay(TimeSpan.FromSeconds(1));
                    boostStatus = boostViewModel.boostEnabled;
                }

                // Only a case-insensitive "true" gives the success page true. Any other answer
                // except "N/A" gives false.
                if (boostStatus.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    Page p = new QuickPointSuccessPage(CustomViews.QuickPoint.QuickPointBottomControlView.BottomControlStyle.NavBoostButton, true);
                    await Navigation.PushAsync(p);
                }
                else
                {
                    Page p = new QuickPointSuccessPage(CustomViews.QuickPoint.QuickPointBottomControlView.BottomControlStyle.NavBoostButton, false);
                    await Navigation.PushAsync(p);
                }
            }
            else
            {
                // Without a boost function, no status is requested and the success page gets the
                // no-boost control style.
                Page p = new QuickPointSuccessPage(CustomViews.QuickPoint.QuickPointBottomControlView.BottomControlStyle.NavNoBoostButton, false);
                await Navigation.PushAsync(p);
            }
        }

        public override void PlayPauseButtonPressed()
        {
            base.PlayPauseButtonPressed();
        }

        public override void SoundButtonPressed()
        {
            base.SoundButtonPressed();

            // Toggles using the manager's static enabled flag, so the button follows the shared
            // tone state rather than a per-page setting.
            if (VariableRateAudioToneManager.enabled)
            {
                VariableRateAudioToneManager.Instance.Disable();
            }
            else
            {
                VariableRateAudioToneManager.Instance.Enable();
            }
        }
    }
}
