/*
 * Builds this page's layout in code, checks for an internet connection with growing timeouts, and
 * makes hashed random tokens. The connection check tries three times and returns at the first try
 * that reports "success". A success on the second or third try, and any exception, is sent to the
 * server as an error report. The token helpers chain together: random bytes become hex, that hex
 * is hashed with SHA-1, and the hash is encoded as Base64.
 */
using Newtonsoft.Json;
using Plugin.SecureStorage;
using Rollbar;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ZXing.Net.Mobile.Forms.ZXingScannerView;
using Dalvotra.Models.Bluetooth.Interfaces;

namespace Dalvotra
{
    public partial class CodeScannerPage : ContentPage
    {
        /// <summary>
        /// Builds the view tree: layout holds grid and then contentGrid, and content sits in row 0,
        /// column 0 of contentGrid. On iOS the page gets 20 units of top padding as well as
        /// safe-area insets.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : new Thickness(0);

            layout = new StackLayout();

            grid = new Grid
            {
                RowSpacing = 30,
                ColumnSpacing = 5,
                Padding = new Thickness(5, 0, 5, 0),
                Margin = new Thickness(0, 0, 0, 5)
            };
            layout.Children.Add(grid);

            Grid contentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 0, 5, 5),
                BackgroundColor = Color.White
            };

            content = new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0)
            };
            Grid.SetColumn(content, 0);
            Grid.SetRow(content, 0);
            contentGrid.Children.Add(content);

            layout.Children.Add(contentGrid);

            Content = layout;
        }

        /// <summary>
        /// Tries timeouts of 3.0, 6.0 and 9.0. Each later try runs only if the one before did not
        /// return exactly "success".
        /// </summary>
        internal static async Task<bool> CheckInternetConnectionAsync()
        {
            try
            {
                // First attempt to check for Internet connection.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3.0))).Equals("success"))
                {
                    return true;
                }
                // Second attempt to check for Internet connection.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6.0))).Equals("success"))
                {
                    // Reaching this line means the first try failed, so the retry value 6 is
                    // reported.
                    ErrorData errorData = new ErrorData
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: " + 6
                    };

                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");
                    });

                    return true;
                }
                // Third attempt to check for Internet connection.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9.0))).Equals("success"))
                {
                    ErrorData errorData = new ErrorData
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: " + 9
                    };

                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");
                    });

                    return true;
                }
            }
            catch(Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                // The exception always goes to Rollbar. The server report and the popup happen
                // only when App.displayErrorMSG is set.
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    ErrorData errorData = new ErrorData
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString()
                    };

                    await Task.Run(() =>
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");
                    });
                    var errorMessage = new PopupPage(true);
                    errorMessage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(errorMessage, true);
                }
            }

            // Returns false when all three tries fail or an exception was caught.
            return false;
        }
        /// <summary>
        /// Each byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF". An empty array
        /// gives "".
        /// </summary>
        internal static string ByteArrayToHexString(byte[] inputArray)
        { StringBuilder stringBuilder = new StringBuilder(""); for (int index = 0; index < inputArray.Length; ++index) stringBuilder.Append(inputArray[index].ToString("X2")); return stringBuilder.ToString(); }
        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-1. The 20-byte digest becomes a 40-character hex string.
        /// </summary>
        internal static string ComputeSha1Hash(string phrase)
        { UTF8Encoding utf8Encoding = new UTF8Encoding(); return CodeScannerPage.ByteArrayToHexString(new System.Security.Cryptography.SHA1CryptoServiceProvider().ComputeHash(utf8Encoding.GetBytes(phrase))); }
        /// <summary>
        /// The 32 random bytes become 64 hex characters, appended to the local time string, and
        /// hashed to 40 hex characters. Base64 of those 40 ASCII bytes is 56 characters ending in
        /// "==", so the token is 54 characters long.
        /// </summary>
        internal static string GenerateRandomToken()
        { byte[] randomBytes = new byte[32]; using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create()) rng.GetBytes(randomBytes); DateTime now = DateTime.Now; return Convert.ToBase64String(Encoding.ASCII.GetBytes(CodeScannerPage.ComputeSha1Hash(now.ToString() + CodeScannerPage.ByteArrayToHexString(randomBytes)))).Replace("=", ""); }
        internal static string GetRandomToken()
        { return CodeScannerPage.GenerateRandomToken(); }
    }
}
