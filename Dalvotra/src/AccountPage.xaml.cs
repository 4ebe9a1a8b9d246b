/*
 * Handles leaving the account page, builds the page's layout in code, and provides static helpers
 * for checking connectivity and making tokens. A back press sets a guard flag and calls
 * NavigateToLaunchScreen, which closes the app when isStartUp is set and otherwise pops this page.
 * CheckInternetConnection retries a platform check and reports late successes to the server.
 * Tokens come from hashing the time plus random bytes with SHA-1, then hex and Base64 encoding.
 * Caught errors go to Rollbar; when App.displayErrorMSG is set they are also printed and shown in
 * a popup.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Rollbar;
using Xamarin.Forms;


namespace Dalvotra
{
    public partial class AccountPage : ContentPage
    {
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // ButtonClicked makes only the first back press navigate; later presses do nothing but
            // are still consumed.
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                App.MasterDetailPage.IsGestureEnabled = true;

                NavigateToLaunchScreen();
            }
            // Returning true suppresses the platform's default back handling, so navigation
            // happens only through NavigateToLaunchScreen.
            return true;
        }

        /// <summary>
        /// Being async void, any exception escaping here could not be awaited by the caller, so all
        /// failures are caught and logged below.
        /// </summary>
        private async void NavigateToLaunchScreen()
        {
            try
            {
                // At startup this page has nothing beneath it to pop, so the app is closed through
                // the platform service instead.
                if (isStartUp)
                {
                    var service = DependencyService.Get<ICloseApplication>();
                    service.closeApplication();
                    return;
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception EE)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, EE);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(EE.ToString());
                    PopupPage popupMSG = new PopupPage(true);
                    popupMSG.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupMSG);
                }
            }
            return;
        }

        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : default(Thickness);

            stack = new StackLayout
            {
                StyleId = "stack",
                Margin = new Thickness(0, 0, 0, 0)
            };

            grid = new Grid
            {
                StyleId = "grid",
                RowSpacing = 30,
                ColumnSpacing = 5,
                Padding = new Thickness(5, 0, 5, 0),
                Margin = new Thickness(0, 0, 0, 5)
            };
            stack.Children.Add(grid);

            Grid scrollGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 5, 5),
                BackgroundColor = Color.White
            };

            layout = new Grid
            {
                StyleId = "layout",
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 0, 0, 0)
            };

            contentstack = new StackLayout
            {
                StyleId = "contentstack"
            };
            contentstack.Children.Add(layout);

            ScrollView scrollView = new ScrollView
            {
                Content = contentstack
            };
            scrollGrid.Children.Add(scrollView);
            stack.Children.Add(scrollGrid);

            Content = stack;
        }

        /// <summary>
        /// Calls CheckForInternet with 3, then 6, then 9, stopping at the first call that returns
        /// "success". A success on the second or third call returns true but also sends the device
        /// maker, model and retry label to the server. Returns false if all three fail or if
        /// anything throws.
        /// </summary>
        internal static async Task<bool> CheckInternetConnection()
        {
            try
            {
                IDownloadFile service = DependencyService.Get<IDownloadFile>();
                if ((await Task.Run(() => service.CheckForInternet(3))).Equals("success"))
                {
                    return true;
                }
                else if ((await Task.Run(() => service.CheckForInternet(6))).Equals("success"))
                {
                    ErrorData errorData = new ErrorData();
                    errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6";

                    await Task.Run(() => {
                        //Send to server
                        
                        var serverService = DependencyService.Get<IGetDalvotraServerInformation>();
                        serverService.SendErrorData(JsonConvert.SerializeObject(errorData), "app.example");
                        
                    });

                    return true;
                }
                else if ((await Task.Run(() => service.CheckForInternet(9))).Equals("success"))
                {
                    var errorData = new ErrorData()
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9",
                    };

                    await Task.Run(() => {
                        //Send to server
                        var serverService = DependencyService.Get<IGetDalvotraServerInformation>();
                        serverService.SendErrorData(JsonConvert.SerializeObject(errorData), "app.example");
                        
                    });

                    return true;

                }
                else
                {
                    return false;
                }
            }
            catch (Exception EE)
            {
                // The exception is always logged. Details are sent to the server and a popup is
                // shown only when displayErrorMSG is set, and the method returns false either way.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, EE);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(EE.ToString());

                    var errorData = new ErrorData()
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + EE.ToString(),
                    };

                    await Task.Run(() => {
                        //Send to server
                        var service = DependencyService.Get<IGetDalvotraServerInformation>();
                        service.SendErrorData(JsonConvert.SerializeObject(errorData), "app.example");
                        
                    });

                    PopupPage popupMSG = new PopupPage(true);
                    popupMSG.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popupMSG);
                }
            }
            return false;
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF" and an empty
        /// array gives "".
        /// </summary>
        internal static string ByteArrayToString(byte[] inputArray)
        {
            StringBuilder output = new StringBuilder("");
            for (int i = 0; i < inputArray.Length; i++)
            {
                output.Append(inputArray[i].ToString("X2"));
            }
            return output.ToString();
        }

        /// <summary>
        /// SHA-1 yields 20 bytes, so the result is always 40 uppercase hex characters.
        /// </summary>
        internal static string HashSha1(string phrase)
        {
            UTF8Encoding encoder = new UTF8Encoding();
            SHA1CryptoServiceProvider sha1Hasher = new SHA1CryptoServiceProvider();
            byte[] hashedDataBytes = sha1Hasher.ComputeHash(encoder.GetBytes(phrase));
            return ByteArrayToString(hashedDataBytes);
        }

        internal static string GenerateRandomToken()
        {
            // Thirty-two random bytes are mixed with the current time before hashing.
            byte[] randomBytes = new byte[32];
            // The generator is disposed as soon as the buffer is filled.
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(randomBytes);
            }
            // DateTime.ToString uses the current culture, so the hashed text varies with device
            // settings.
            DateTime dateTime = DateTime.Now;
            // The 40-character hex hash is Base64-encoded as ASCII bytes: 40 bytes give 56
            // characters ending in "==". Stripping '=' leaves a 54-character token.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(HashSha1(dateTime.ToString() + ByteArrayToString(randomBytes)))).Replace("=", "");
        }

        /// <summary>
        /// Delegates to GenerateRandomToken with no changes.
        /// </summary>
        internal static string CreateToken()
        {
            return GenerateRandomToken();
        }
    }
}
