/*
 * Shows the last step of the setup flow: a success heading and numbered instructions, built in
 * code each time the page appears, plus a tappable results note that opens a popup. The
 * ButtonClicked flag lets only one navigation or popup start per tap. It is cleared when the page
 * appears again, by a one-second timer after the popup tap, or on the early return in the Next
 * handler. On Next, while the shared display name still holds its placeholder, the page fetches
 * registration data for the selected device's serial number. It then updates the local product
 * table and secure storage, sets the shared name, image and boost flag, and goes to the home page.
 */
using System;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfChart.XForms;
using Dalvotra.CustomViews;
using Dalvotra.CustomViews.Components;
using Dalvotra.Models.Dalvotra;
using Dalvotra.Models.Dalvotra.Enums;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.SmartWaveViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickPointSuccessPage : QuickPointBasePage

    {
        private SizableFontLabel instructionLabel;
        private SizableFontLabel locationInformationLabel;
        private SizableFontLabel ResultsMayVaryLabel;
        private CustomViews.Visualization.DalvotraButton completeButton;
        private BoostViewModel viewModel;
        /// <summary>
        /// Holds the boost state passed to the constructor; BoostButtonPressed flips it, and its
        /// value is handed to the results popup and the bottom control.
        /// </summary>
        private bool hasBoost;
        /// <summary>
        /// Re-entry guard shared by the tap handlers on this page; each handler sets it before
        /// acting, so a second quick tap is ignored.
        /// </summary>
        private bool ButtonClicked { get; set; }

        public QuickPointSuccessPage(CustomViews.QuickPoint.QuickPointBottomControlView.BottomControlStyle bottomControlStyle, bool isBoostEnabled = false) : base(StatusStyle.Normal, bottomControlStyle)
        {
            InitializeComponent();

            ButtonClicked = false;
            hasBoost = isBoostEnabled;
            viewModel = new BoostViewModel();
            canDisplayBoardIssue = false;
        }

        /// <summary>
        /// Stops disconnect observation, pairing with ObserveDisconnects in OnAppearing so that
        /// disconnects are observed only while this page is visible.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IgnoreDisconnects();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reset on every appearance so that taps work again after the user navigates back to
            // this page.
            ButtonClicked = false;
            ObserveDisconnects();
            bottomControlStack.changeNextButton();
            // InitView creates new views and passes them to AddPageContent on every appearance,
            // not only the first.
            InitView();
        }

        /// <summary>
        /// Builds the layout in code: the heading goes in the top grid row, and the instructions
        /// and results note go in the bottom row. The whole grid is wrapped in a scroll view so the
        /// long text stays reachable on small screens.
        /// </summary>
        void InitView()
        {
            instructionLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 0, 20, 0),
                FontSizeFactor = 2,
                Text = "Success!"
            };
            // MaxLines of 15 leaves room for the instruction text, whose line breaks are embedded
            // in the string.
            locationInformationLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(20, 0, 20, 10),
                MaxLines = 15,
                FontSizeFactor = 1.3,
                Text = "1) Permanently mount your antenna \n\n2) Run a TV channel scan\n\n3) Watch Free TV! \n\n * Pro Tip - Rerun a channel scan on\n your TV every few weeks to capture\n any new TV channels, especially\n due to FCC Repack/ATSC 3.0\n changes throughout 2020"

            };
            ResultsMayVaryLabel = new SizableFontLabel
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = DalvotraColors.DalvotraBlue(),
                TextDecorations = TextDecorations.Underline,
                MaxLines = 3,
                FontSizeFactor = 1,
                Text = "*Your results may vary.",
            };

            StackLayout buttonsStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10, 0, 10, 0)
            };
            completeButton = new CustomViews.Visualization.DalvotraButton()
            {
                Text = "Complete",
                Margin = new Thickness(25, 0, 15, 0),
            };
        
            buttonsStackLayout.Children.Add(locationInformationLabel);
            buttonsStackLayout.Children.Add(ResultsMayVaryLabel);
            completeButton.Clicked += CompleteButton_Clicked;
            // The tap recognizer makes the underlined note act like a link that opens the results
            // popup.
            TapGestureRecognizer ResultsMayVaryLabelTapped = new TapGestureRecognizer();
            ResultsMayVaryLabelTapped.Tapped += ResultsGesture_Tapped;
            ResultsMayVaryLabel.GestureRecognizers.Add(ResultsMayVaryLabelTapped);

            ContentView contentView = new ContentView
            {
                Padding = new Thickness(0d, 0d, 0d, 0d),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.White
            };
            // Star heights of 0.2 and 0.8 split the height one to four; for example, 500 units of
            // height gives 100 to the heading row and 400 to the instructions row.
            Grid containerGrid = new Grid
            {
                //Setting up a grid to partition the table. May be unnecessary but will allow
                //flexiblity if we want to redesign the table and its size relative to the page.
                Margin = new Thickness(0d, 0d, 0d, 0d),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // Moves the status bar to step 3 before the content is added.
            quickPointStatusBar.UpdateStatusProgress(3);
            containerGrid.Children.Add(instructionLabel, 0, 0);
            containerGrid.Children.Add(buttonsStackLayout, 0, 1);

            ScrollView wrapperScrollView = new ScrollView
            {
                Content = containerGrid
            };
            contentView.Content = wrapperScrollView;
            AddPageContent(contentView);
            // Keeps the bottom control's boost display in line with hasBoost each time the view is
            // rebuilt.
            bottomControlStack.setBoost(hasBoost);
        }

        /// <summary>
        /// Pushes the popup only when the popup stack is empty, so repeated taps never stack
        /// popups. The guard is released one second later by the timer, whether or not a popup was
        /// pushed.
        /// </summary>
        private async void ResultsGesture_Tapped(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    CustomViews.PopupPageViews.ResultsMayVary popupPage = new CustomViews.PopupPageViews.ResultsMayVary(hasBoost);
                    await PopupNavigation.Instance.PushAsync(popupPage);
                }
                // ClickButtonAgain returns false, so this timer fires once.
                Device.StartTimer(TimeSpan.FromSeconds(1), ClickButtonAgain);
            }
        }

        /// <summary>
        /// Pushes a new home page; unlike the other handlers it does not check ButtonClicked.
        /// </summary>
        private async void CompleteButton_Clicked(object sender, EventArgs e)
        {
          
            SWHomePage homePage = new SWHomePage();
            await Navigation.PushAsync(homePage);
        }

        /// <summary>
        /// ButtonClicked is not reset on this path until the page appears again, so further
        /// button presses here are ignored until then.
        /// </summary>
        public override async void NextButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                // The placeholder name "Display Name" means registration details have not been
                // loaded yet; any other name skips the lookup and goes straight to navigation.
                if (_displayName.Equals("Display Name"))
                {

                    try
                    {
                        // The loading popup covers the page while the network lookup runs and is
                        // popped on every exit path below.
                        PopupPage popupPage = new PopupPage(false);
                        popupPage.setLabelText("Loading...", true);
                        await PopupNavigation.Instance.PushAsync(popupPage);
                        // The loading popup has already been pushed at this point, so it is
                        // removed and the guard cleared before returning; the navigation below is
                        // skipped.
                        if (App.deviceManager.selectedDalvotraDevice.Type != DalvotraDevice.SmartWave)
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                            catch { }
                            ButtonClicked = false;
                            return;
                        }
                        // The type check above means this cast runs only for SmartWave devices.
                        Models.Dalvotra.Device.SmartWave.SmartWave smartWave = (Models.Dalvotra.Device.SmartWave.SmartWave)App.deviceManager.selectedDalvotraDevice;
                        string SN = smartWave.GetSerialNumber();
                        // The serial number can carry null padding characters. Stripping them,
                        // trimming and upper-casing lets it match registration records; for
                        // example, "ab12\0\0" becomes "AB12".
                        SN = SN.Replace("\0", string.Empty).Trim().ToUpper();
                        // The service call runs through Task.Run, so the lookup blocks a worker
                        // thread instead of the UI thread.
                        DalvotraWebServer dalvotraWebServer = await System.Threading.Tasks.Task.Run(() => { return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.antenna-vendor.example/v2/products/registrations?paginated=false"); });
                        // A null or empty registration list skips all local updates and goes on to
                        // the error report.
                        if (dalvotraWebServer.registrations != null && dalvotraWebServer.registrations.Length > 0)
                        {
                            foreach (RegisteredInformation regInfo in dalvotraWebServer.registrations)
                            {
                                // Every registration whose serial number matches, ignoring case,
                                // is processed, so with duplicates the last one decides the shared
                                // name, image and storage entry.
                                if (regInfo.serial_number.Equals(SN, System.StringComparison.OrdinalIgnoreCase))
                                {
                                    int id = 0;
                                    bool needsToInsert = true;
                                    string name = "";
                                    // Scans the whole product table. If several rows share the
                                    // serial number, the id and nickname of the last matching row
                                    // are kept.
                                    foreach (DalvotraProduct product in App.connection.Table<DalvotraProduct>())
                                    {
                                        if (regInfo.serial_number.Equals(product.SerialNumber, System.StringComparison.OrdinalIgnoreCase))
                                        {
                                            id = product.Id;
                                            name = product.nickname;
                                            needsToInsert = false;
                                        }
                                    }
                                    // A new serial number gets a new row. A known one is replaced
                                    // by Id, which keeps the stored nickname while refreshing the
                                    // image file name.
                                    if (needsToInsert)
                                    {
                                        App.connection.Insert(new DalvotraProduct { AdminPassword = "N/A", SerialNumber = regInfo.serial_number, ModelImageFileName = regInfo.product.thumbnail.filename, isBLE=true});
                                    }
                                    else
                                    {
                                        App.connection.InsertOrReplace(new DalvotraProduct { AdminPassword = "N/A", SerialNumber = regInfo.serial_number, Id = id, ModelImageFileName = regInfo.product.thumbnail.filename, nickname = name, isBLE = true });
                                    }
                                    // Stores the model number, thumbnail file name and short title
                                    // joined by commas, keyed by serial number.
                                    Plugin.SecureStorage.CrossSecureStorage.Current.SetValue(regInfo.serial_number, (regInfo.product.model_number + "," + regInfo.product.thumbnail.filename + "," + regInfo.product.short_title));
                                    // A null model number becomes an empty string, which no longer
                                    // equals the placeholder, so later Next presses skip the
                                    // lookup.
                                    _displayName = regInfo.product.model_number ?? "";
                                    displayImage = ImageSource.FromUri(new System.Uri("https://cdn.antenna-vendor.example/images/" + regInfo.product.thumbnail.filename));
                                    // Only the first QR code's variant is checked. A capability
                                    // named "preamp" sets hasBoostFunction to true, and nothing
                                    // here sets it back to false.
                                    if (regInfo.redactedQrCodes != null && regInfo.redactedQrCodes.Length > 0)
                                    {
                                        if (regInfo.redactedQrCodes[0].variant != null && regInfo.redactedQrCodes[0].variant.capabilities != null)
                                        {
                                            foreach (QRCapabilities qrcapabilities in regInfo.redactedQrCodes[0].variant.capabilities)
                                            {
                                                if (qrcapabilities.name.Equals("preamp"))
                                                {
                                                    hasBoostFunction = true;
                                                }
                                            }
                                        }
                                    }
                                    
                                    UpdateMenuMessage updateMenuMessage = new UpdateMenuMessage { message = "update" };
                                    // The menu update message is sent on the main thread so
                                    // subscribers that change the UI run there.
                                    Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<UpdateMenuMessage>(updateMenuMessage, "UpdateMenuMessage"); });                                       
                                }
                            }
                        }


                        // The error report is sent after the lookup whether or not a match was
                        // found. It carries the phone make and model and the cleaned serial
                        // number.
                        ErrorData err = new ErrorData { ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Device info not available. Had to retrieve again" };
                        await System.Threading.Tasks.Task.Run(() => { DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(err), smartWave.GetSerialNumber().Replace("\0", string.Empty).Trim().ToUpper()); });
                        try
                        {
                            // Remove old popup
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        catch { }
                    }
                    catch
                    {
                        // Any exception in the lookup lands here. The loading popup is popped if a
                        // popup remains, and control falls through to navigation, so a failed
                        // lookup still reaches the home page.
                        try
                        {
                            // Remove the loading popup if it is still showing
                            if (PopupNavigation.Instance.PopupStack.Count > 0)
                            {
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                        }
                        catch { }
                    }
                   
                    
                }
                // Reached whether the lookup ran, succeeded or failed. ButtonClicked stays set, so
                // the page cannot navigate twice.
                base.NextButtonPressed();
                SWHomePage homePage = new SWHomePage();
                await Navigation.PushAsync(homePage);
            }
        }

        /// <summary>
        /// Calls disable when boost is on and enable when it is off, then flips hasBoost so the
        /// flag tracks the state just requested. This handler has no tap guard.
        /// </summary>
        public override void BoostButtonPressed()
        {
            base.BoostButtonPressed();
            if (hasBoost)
            {
                viewModel.disableBoost();
            }
            else
            {
                viewModel.enableBoost();
            }
            hasBoost = !hasBoost;
        }

        /// <summary>
        /// Pops this page once per guarded press; the guard stays set until the page appears again.
        /// </summary>
        public override void BottomControlBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                base.BottomControlBackButtonPressed();
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// A menu tap pops this page, guarded in the same way as the back buttons.
        /// </summary>
        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Both branches return true, which tells the platform the back press is handled. The
        /// system never pops the page itself; the page pops itself only on the first press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                Navigation.PopAsync();
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Timer callback: clears the guard and returns false so Device.StartTimer does not
        /// schedule it again.
        /// </summary>
        private bool ClickButtonAgain()
        {
            ButtonClicked = false;
            return false;
        }
    }
}
