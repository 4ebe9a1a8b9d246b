/*
 * Shows the first step of the guided setup flow: an instruction that names the device model, an
 * illustration and a "not now" link. It also asks for the OTA file each time the page appears.
 * Next pushes QuickPointSetupPage, while the link goes to SWHomePage, first resolving the model
 * from the online registration list when _displayName still holds its placeholder. The menu,
 * bottom back and hardware back actions leave the flow the same way: they broadcast an
 * UpdateMenuMessage, place a GridPage under this page, pop, and rebuild the master menu. A
 * ButtonClicked guard, cleared on appearing or by a one-shot timer, keeps any of these from
 * running twice.
 */
using System;
using System.Threading.Tasks;
using Dalvotra.CustomViews.Components;
using Dalvotra.CustomViews.PopupPageViews;
using Dalvotra.CustomViews.QuickPoint;
using Dalvotra.CustomViews.Visualization;
using Dalvotra.Models.Audio;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.SimpleAudioPlayer;
using System.Web;
using Dalvotra.Models.Dalvotra;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.Dalvotra.Enums;
using Newtonsoft.Json;
using System.Net.Http;
using Plugin.SecureStorage;
using System.Xml.Schema;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.Geolocator;
using Dalvotra.SmartWaveViews.CompanionViews;
using Dalvotra.Models.OTA;

namespace Dalvotra.SmartWaveViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickPointStartPage : QuickPointBasePage
    {
        #region -- Public Properties --

        #endregion

        #region -- Private Properties --

        /// <summary>
        /// Double-tap guard shared by every navigation action on this page. NextButtonPressed
        /// schedules a reset, and the guard is also cleared whenever the page appears.
        /// </summary>
        private bool ButtonClicked
        {
            get;
            set;
        }

        #endregion

        #region -- Xamarin Forms Lifecycle Events --

        /// <summary>
        /// These are fields so that InitView can rebuild them on every appearance. Only the
        /// instruction text depends on state.
        /// </summary>
        private SizableFontLabel instructionLabel = null;
        private SizableFontLabel notnowLabel = null;
        private Image instructionImage = null;

        public QuickPointStartPage() : base(StatusStyle.Normal, QuickPointBottomControlView.BottomControlStyle.NavNoMapListButton)
        {
            InitializeComponent();
            canDisplayBoardIssue = false;
            this.ButtonClicked = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing the guard here lets the actions work again after returning from a pushed
            // page. This matters for the not-now path, which schedules no timer.
            this.ButtonClicked = false;
            this.ObserveDisconnects();
            this.InitView();

            bottomControlStack.changeNextButton();


            // A new manager is created and GetOtaFile is called again on every appearance. The
            // callback only logs completion, and the file is not used by this page.
            OTAFileManager manager = new OTAFileManager();

            manager.GetOtaFile((file) =>
            {
                System.Console.WriteLine("Finished downloading OTA file");
            });


        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            this.IgnoreDisconnects();
        }

        #endregion

        #region -- Private Helper Methods --

        private void InitView()
        {
            instructionLabel = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                MaxLines = 3,
                FontSizeFactor = 1.25f,
                Text = "Let's position your Dalvotra " + _displayName + " to find free HDTV channels. Press next to get started."
            };
            // "Display Name" is treated as the unset model name, and in that case generic wording
            // replaces the model in the sentence.
            if (_displayName.Equals("Display Name"))
            {
                instructionLabel.Text = "Let's position your Dalvotra Antenna to find free HDTV channels. Press next to get started.";
            }

            // Loaded from an image embedded as a resource in the assembly.
            this.instructionImage = new Image()
            {
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(15, 15, 15, 50),
                Source = ImageSource.FromResource("Dalvotra.images.SmartWaveMan.png")
            };



            notnowLabel = new SizableFontLabel()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = DalvotraColors.DalvotraBlue(),
                TextDecorations = TextDecorations.Underline,
                MaxLines = 3,
                FontSizeFactor = 1.00f,
                Text = "Not now, I'll set this up later."
            };

            // Tapping the underlined label is the only way to reach NotnowGesture_Tapped.
            TapGestureRecognizer notnowGesture = new TapGestureRecognizer();
            notnowGesture.Tapped += NotnowGesture_Tapped;
            notnowLabel.GestureRecognizers.Add(notnowGesture);


            var contentLayout = new ContentView()
            {
                Padding = 0,
                Margin = 0
            };

            var contentLayoutGrid = new Grid()
            {
                Padding = 0,
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0
            };

            // The rows split the height 30/55/15, so an 800-point grid gives 240 points to the
            // text, 440 to the image and 120 to the link.
            contentLayoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) });
            contentLayoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.55, GridUnitType.Star) });
            contentLayoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
            contentLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


            // Step 0 on the status bar; the setup page shows step 1.
            this.quickPointStatusBar.UpdateStatusProgress(0);
            contentLayoutGrid.Children.Add(instructionLabel, 0, 0);
            contentLayoutGrid.Children.Add(instructionImage, 0, 1);
            contentLayoutGrid.Children.Add(this.notnowLabel, 0, 2);

            contentLayout.Content = contentLayoutGrid;

            this.AddPageContent(contentLayout);
        }

        #endregion

        #region -- Public Helper Methods --

        public override void NextButtonPressed()
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;
                base.NextButtonPressed();
                var setupPage = new QuickPointSetupPage();

                Navigation.PushAsync(setupPage);
                // Clears the guard after one second. ClickButtonAgain returns false, so the timer
                // does not repeat.
                Device.StartTimer(TimeSpan.FromSeconds(1), this.ClickButtonAgain);
            }
        }

        /// <summary>
        /// Skips setup and opens the home page. If the model name is still the placeholder, it
        /// first looks up this device's registration online. The guard is cleared when the page appears again.
        /// </summary>
        private async void NotnowGesture_Tapped(object sender, EventArgs e)
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;
                // Only the placeholder name triggers the online lookup; any other name goes
                // straight to the home page.
                if (_displayName.Equals("Display Name"))
                {
                    try
                    {
                        // The loading popup is awaited onto the stack first so that every later
                        // exit path can pop it.
                        PopupPage loadingPopup = new PopupPage(false);
                        loadingPopup.setLabelText("Loading...", true);
                        await PopupNavigation.Instance.PushAsync(loadingPopup, true);
                        // If the selected device is not a SmartWave, the loading popup is closed,
                        // ButtonClicked is cleared and the method returns without navigating.
                        if (App.deviceManager.selectedDalvotraDevice.Type == DalvotraDevice.SmartWave)
                        {
                            // The cast is guarded by the Type check above.
                            SmartWave selectedSmartWave = (SmartWave)App.deviceManager.selectedDalvotraDevice;
                            string SN = selectedSmartWave.GetSerialNumber();
                            // Normalises the serial for comparison by removing NUL padding,
                            // trimming whitespace and upper-casing, so "ab12\0\0 " becomes "AB12".
                            SN = SN.Replace("\0", string.Empty).Trim().ToUpper();

                            // The blocking server call runs on a worker thread so the UI thread
                            // stays free while the loading popup is shown.
                            DalvotraWebServer serverInformation = await Task.Run(() =>
                            {
                                return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.vendor.example/v2/products/registrations?paginated=false");

                            });
                            // A null or empty list skips matching, but the error report below is
                            // still sent.
                            if (serverInformation.registrations != null && serverInformation.registrations.Length != 0)
                            {
                                // There is no break, so every matching registration is processed
                                // and the last one decides the name, image and storage entry.
                                foreach (RegisteredInformation websiteInformation in serverInformation.registrations)
                                {
                                    if (websiteInformation.serial_number.Equals(SN, StringComparison.OrdinalIgnoreCase))
                                    {
                                        int tempId = 0;
                                        bool newId = true;
                                        string nickname = "";

                                        // Scans the whole local product table. If several rows
                                        // share the serial, the last one supplies the Id and
                                        // nickname.
                                        foreach (DalvotraProduct entry in App.connection.Table<DalvotraProduct>())
                                        {
                                            if (websiteInformation.serial_number.Equals(entry.SerialNumber, StringComparison.OrdinalIgnoreCase))
                                            {
                                                tempId = entry.Id;
                                                nickname = entry.nickname;
                                                newId = false;
                                            }
                                        }
                                        // With no local row, a new one is inserted. Otherwise
                                        // InsertOrReplace reuses the found Id and carries over the
                                        // stored nickname, which the new object would otherwise
                                        // drop.
                                        if (newId)
                                        {
                                            App.connection.Insert(new DalvotraProduct()
                                            {
                                                AdminPassword = "N/A",
                                                SerialNumber = websiteInformation.serial_number,
                                                ModelImageFileName = websiteInformation.product.thumbnail.filename,
                                                isBLE = true
                                            });
                                        }
                                        else
                                        {
                                            App.connection.InsertOrReplace(new DalvotraProduct()
                                            {
                                                AdminPassword = "N/A",
                                                SerialNumber = websiteInformation.serial_number,
                                                Id = tempId,
                                                ModelImageFileName = websiteInformation.product.thumbnail.filename,
                                                nickname = nickname,
                                                isBLE = true
                                            });
                                        }


                                        // Stores the model number, thumbnail file name and short
                                        // title as one comma-joined string keyed by the serial.
                                        CrossSecureStorage.Current.SetValue(websiteInformation.serial_number, websiteInformation.product.model_number + "," + websiteInformation.product.thumbnail.filename + "," + websiteInformation.product.short_title);

                                        // A null model number becomes an empty string, which no
                                        // longer equals the placeholder, so the check above skips
                                        // the lookup on a later tap while _displayName keeps this
                                        // value.
                                        _displayName = websiteInformation.product.model_number ?? "";

                                        // The image URI is a fixed base address followed by the
                                        // thumbnail file name.
                                        displayImage = ImageSource.FromUri(new Uri("https://images.vendor.example/images/" + websiteInformation.product.thumbnail.filename));
                                        // Only the first QR code entry's variant is checked. A
                                        // capability named "preamp" sets the static boost flag,
                                        // and nothing here sets it back to false.
                                        if (websiteInformation.redactedQrCodes != null && websiteInformation.redactedQrCodes.Length != 0)
                                        {
                                            if (websiteInformation.redactedQrCodes[0].variant != null && websiteInformation.redactedQrCodes[0].variant.capabilities != null)
                                            {
                                                foreach (QRCapabilities capabilities in websiteInformation.redactedQrCodes[0].variant.capabilities)
                                                {
                                                    if (capabilities.name.Equals("preamp"))
                                                    {
                                                        QuickPointStartPage.hasBoostFunction = true;
                                                    }
                                                }
                                            }
                                        }
                                        // Asks menu subscribers to refresh now that the model and
                                        // image are known, with the send marshalled to the main
                                        // thread.
                                        UpdateMenuMessage message = new UpdateMenuMessage()
                                        {
                                            message = "update"
                                        };

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            MessagingCenter.Send<UpdateMenuMessage>(message, "UpdateMenuMessage");
                                        });
                                    }
                                }
                            }
                            // The report is sent whenever the selected device is the SmartWave
                            // type and the lookup did not throw, whether or not a registration
                            // matched.
                            ErrorData errorData = new ErrorData()
                            {
                                ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "Device info not available. Had to retrieve again",
                            };


                            string errorDataJson = JsonConvert.SerializeObject(errorData);
                            // The serial is read again and normalised the same way as SN.
                            string deviceSN = selectedSmartWave.GetSerialNumber().Replace("\0", string.Empty).Trim().ToUpper();
                            await Task.Run(() =>
                            {
                                DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(errorDataJson, deviceSN);
                            }); try
                            {

                                // A failure to pop is swallowed so it cannot reach the outer
                                // catch.
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch { }
                        }
                        else
                        {
                            // For other device types the guard is cleared and the method returns
                            // without navigating, so the link can be tapped again.
                            this.ButtonClicked = false;
                            await PopupNavigation.Instance.PopAsync();
                            return;
                        }


                    }
                    catch
                    {
                        // Any failure in the lookup closes the loading popup if possible and still
                        // falls through to the home page below.
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch { }
                    }
                }
                // Reached after a finished lookup, after a caught failure, or directly when the
                // name is already set. The guard stays set until OnAppearing clears it.
                SWHomePage homePage = new SWHomePage();
                await Navigation.PushAsync(homePage);
            }


        }

        public override void MenuTap_TappedAsync(object sender, EventArgs e)
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;
                // Each exit path first broadcasts UpdateMenuMessage on the main thread so that
                // menu subscribers refresh.
                UpdateMenuMessage message = new UpdateMenuMessage()
                {
                    message = "update"
                };

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<UpdateMenuMessage>(message, "UpdateMenuMessage");
                });
                // The GridPage for the current connection is inserted beneath this page before the
                // pop, so the pop lands on it rather than on whatever was below.
                Navigation.InsertPageBefore(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false), this);
                Navigation.PopAsync();
                // Replaces the side menu with one built for the same connection and IP.
                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);
            }
        }

        /// <summary>
        /// Same exit sequence as MenuTap_TappedAsync.
        /// </summary>
        public override void BottomControlBackButtonPressed()
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;
                UpdateMenuMessage message = new UpdateMenuMessage()
                {
                    message = "update"
                };

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<UpdateMenuMessage>(message, "UpdateMenuMessage");
                });


                Navigation.InsertPageBefore(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false), this);
                Navigation.PopAsync();
                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);
            }
        }

        public override void SoundButtonPressed()
        {
            base.SoundButtonPressed();
            // Toggles a static flag that every page reading it shares.
            VariableRateAudioToneManager.enabled = !VariableRateAudioToneManager.enabled;
        }

        /// <summary>
        /// Runs the same exit sequence and returns true in both branches, so the platform never
        /// does its own back navigation from this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!this.ButtonClicked)
            {
                this.ButtonClicked = true;
                UpdateMenuMessage message = new UpdateMenuMessage()
                {
                    message = "update"
                };

                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<UpdateMenuMessage>(message, "UpdateMenuMessage");

                });
                Navigation.InsertPageBefore(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false), this);

                Navigation.PopAsync();

                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Returning false makes the Device.StartTimer callback run only once.
        /// </summary>
        private bool ClickButtonAgain()
        {
            this.ButtonClicked = false;
            return false;
        }



        #endregion
    }
}
