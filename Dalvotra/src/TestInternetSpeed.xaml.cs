/*
 * Builds a popup page that asks whether to test the download speed, runs the test, and shows the
 * result. The constructor creates every label, button and the spinner in code and wires their
 * handlers, then adds only the question and the Yes/Cancel grid to the page's stack layout.
 * Pressing Yes hides that prompt and appends the waiting label and spinner. It runs the platform's
 * IDownloadFile service off the UI thread, then appends either a success or failure label followed
 * by Continue. Cancel, Continue and the back button all close the popup through PopupNavigation,
 * and ButtonClicked gates closing while a test is in progress.
 */
using System;
using Rollbar;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Dalvotra.Utility;
using System.Threading.Tasks;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestInternetSpeed
    {
        /// <summary>
        /// Checked only in OnBackButtonPressed; when true, the back button is swallowed without
        /// closing the popup.
        /// </summary>
        public bool preventBackButton { get; set; }
        /// <summary>
        /// Set when a test starts and cleared one second after it finishes; while it is true,
        /// Cancel and Continue do nothing and a second Yes press is ignored.
        /// </summary>
        public bool ButtonClicked { get; set; }
        public string imagePath { get; set; }

        public TestInternetSpeed()
        {
            try
            {
                InitializeComponent();

                ButtonClicked = false;



                Label TestInternetLabel = new Label
                {
                    Text = "Would you like to test your internet download speed?",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center,
                };

                Button OKButton = new Button
                {
                    Text = "Yes",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    Margin = new Thickness(0, 0, 0, 10),
                };

                Button CancelButton = new Button
                {
                    Text = "Cancel",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    Margin = new Thickness(0, 0, 0, 10),
                    IsVisible = true
                };

                Button ContinueButton = new Button
                {
                    Text = "Continue",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                    Margin = new Thickness(0, 0, 0, 10),
                };


                // The grid gets one 50-unit row; its columns come from the column indexes passed
                // to Children.Add, so Cancel sits at the left (column 0) and Yes at the right
                // (column 1).
                Grid buttongrid = new Grid
                {
                    Padding = new Thickness(20, 10, 20, 0),
                    RowDefinitions =
                {
                new RowDefinition { Height = new GridLength (50) },
               }
                };
                buttongrid.Children.Add(OKButton, 1, 0);
                buttongrid.Children.Add(CancelButton, 0, 0);

                Label WaitingLabel = new Label
                {
                    Text = "Testing Internet Download Speed...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center,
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
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center,
                };

                Label FailureLabel = new Label
                {
                    Text = "There was an issue testing the download speed. Please check your network and try again.",
                    TextColor = Color.FromHex("#565656"),                    
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center,
                };

                //Event Handlers

                CancelButton.Clicked += new EventHandler(CancelButton_Clicked);
                // Continue shares Cancel's handler, so after a result both simply close the popup
                // once ButtonClicked has been cleared.
                ContinueButton.Clicked += new EventHandler(CancelButton_Clicked);

                OKButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Guards against re-entry from taps that arrive before the prompt grid is
                        // hidden.
                        if (ButtonClicked == false)
                        {
                            ButtonClicked = true;
                            TestInternetLabel.IsVisible = false;
                            buttongrid.IsVisible = false;

                            // The waiting label and spinner are appended below the now hidden
                            // prompt rather than replacing it.
                            stack.Children.Add(WaitingLabel);
                            stack.Children.Add(activityIndicator);

                            // Task.Run keeps the download off the UI thread; execution resumes
                            // after the await, where the stack is changed again.
                            var DownloadResult = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IDownloadFile>().DownloadFile());
                            string speed = DownloadResult;
                            

                            // The service reports failure with the literal string "error"; any
                            // other string is shown as the speed, e.g. "12.5" becomes "Your
                            // internet download speed is 12.5 Mb/Sec.".
                            if (speed != "error")
                            {
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;
                                SuccessLabel.Text = "Your internet download speed is " + speed + " Mb/Sec.";

                                stack.Children.Add(SuccessLabel);
                                stack.Children.Add(ContinueButton);
                            }
                            else
                            {
                                WaitingLabel.IsVisible = false;
                                activityIndicator.IsVisible = false;

                                stack.Children.Add(FailureLabel);
                                stack.Children.Add(ContinueButton);                                
                            }

                            // The timer callback returns false, so it fires once, one second
                            // later, and clears ButtonClicked so Continue can close the popup.
                            Device.StartTimer(TimeSpan.FromSeconds(1.0)
                                              , new Func<bool>(() =>
                                              {
                                                  ButtonClicked = false;
                                                  return false;
                                              }));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached if the service lookup, the download or a layout change throws;
                        // the same cleanup as the "error" branch follows.
                        WaitingLabel.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        // The success branch may already have added Continue before something
                        // threw, so the failure pair is only added when Continue is not yet on the
                        // page.
                        if (!stack.Children.Contains(ContinueButton))
                        {
                            stack.Children.Add(FailureLabel);
                            stack.Children.Add(ContinueButton);
                        }

                        // Every failure is reported at Critical level; the on-screen popup depends
                        // on App.displayErrorMSG.
                        RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var page = new PopupPage(true);
                            page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page);
                        }

                        // Cleared after one second as on the normal path, so Continue works after
                        // a failure too.
                        Device.StartTimer(TimeSpan.FromSeconds(1.0)
                                  , new Func<bool>(() =>
                                  {
                                      ButtonClicked = false;
                                      return false;
                                  }));
                        
                    }
                };


                // Only the question and the Yes/Cancel grid are visible at first; the other views
                // are added to the stack later by the Yes handler.
                stack.Children.Add(TestInternetLabel);
                stack.Children.Add(buttongrid);
            
            }
            catch (Exception ex)
            {
                // A failure while building the page is logged the same way, leaving the page with
                // whatever was added before the exception.
                RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Critical, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    var page = new PopupPage(true);
                    page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // This call is not awaited because a constructor cannot await.
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page);
                }
            }
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            // A tap during a running test, or within one second of its result, is ignored instead
            // of closing the popup.
            if (ButtonClicked == false)
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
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
        /// Always returns true, which marks the back press as handled so the default back behaviour
        /// does not also run; the popup is closed here unless preventBackButton is set.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (preventBackButton == false)
            {
                try
                {
                    // Any exception from the pop is discarded so the back press still returns
                    // true.
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                }
                catch { }
            }

            return true;
        }       
    }
}
