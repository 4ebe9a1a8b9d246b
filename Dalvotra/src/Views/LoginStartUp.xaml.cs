/*
 * Runs the app's opening screen. The constructor builds a grey header bar with a logo and starts a
 * one-shot timer that calls RunStartUp half a second later. RunStartUp shows a "Setting things
 * up..." popup, reads the locally stored product rows and checks connectivity through
 * HasInternetWithRetries. When online, it refreshes the tokens kept in secure storage. It then
 * removes the popup and pushes the next page onto the app-wide master-detail navigation. Which
 * page it pushes depends on connectivity, on the "userToken" and "HasConnecT" secure-storage keys,
 * on the result of the country lookup and on whether any product rows exist.
 */
using Newtonsoft.Json;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rollbar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginStartUp : ContentPage
    {
        /// <summary>
        /// Prefix for embedded resource names; the logo is loaded from this prefix followed by the
        /// file name.
        /// </summary>
        public string imagePath { get; set; }
        public bool ButtonClicked { get; set; }
        public LoginStartUp()
        {
            InitializeComponent();
            // Returning false from a Device.StartTimer callback stops the timer after its first
            // tick, so RunStartUp fires exactly once, 500 ms after the page is constructed.
            Func<bool> runStartUp = delegate
            {
                RunStartUp();
                return false;
            };
            imagePath = "Dalvotra.images.";
            ButtonClicked = false;
            BackgroundImageSource = "Background960x1440.png";
            Image ImageLayout = new Image
            {
                Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 10, 5),
                Opacity = 1
            };
            // A single 45-unit header row is split into star columns weighted .15, .6 and .25,
            // which sum to 1. On a 400-unit-wide grid that gives columns of about 60, 240 and 100.
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(45)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(.15, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(.6, GridUnitType.Star)
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(.25, GridUnitType.Star)
            });
            grid.BackgroundColor = Xamarin.Forms.Color.FromHex("#6D6E71");
            // Column index 2, row 0 places the logo in the right-hand quarter of the header row.
            grid.Children.Add(ImageLayout, 2, 0);
            // The timer is started only after the layout is complete, so the header is in place
            // before the startup popup appears.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), runStartUp);
        }

        /// <summary>
        /// Makes up to three connectivity checks with the arguments 3, 6 and 9 and returns true on
        /// the first one that answers "success". A pass on the second or third check still returns
        /// true but also sends an error report naming that retry. If all three fail, it returns
        /// false.
        /// </summary>
        internal static async Task<bool> HasInternetWithRetries()
        {
            try
            {
                // Task.Run keeps each blocking platform check off the calling thread.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3))).Equals("success"))
                {
                    return true;
                }
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6))).Equals("success"))
                {
                    // This report is sent only when the first check failed. It records the device
                    // maker, the model and which retry succeeded.
                    ErrorData data = new ErrorData
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6"
                    };
                    await Task.Run(delegate
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(data), "app.vendor.example");
                    });
                    return true;
                }
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9))).Equals("success"))
                {
                    ErrorData data = new ErrorData
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9"
                    };
                    await Task.Run(delegate
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(data), "app.vendor.example");
                    });
                    return true;
                }
                return false;
            }
            catch (Exception f)
            {
                // Any exception is logged to Rollbar. The method then returns false, so the caller
                // takes the offline path.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, f);
                // Only when App.displayErrorMSG is set is the exception printed, reported and
                // shown to the user in a closeable popup.
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(f.ToString());
                    ErrorData data = new ErrorData
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + f.ToString()
                    };
                    await Task.Run(delegate
                    {
                        DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(data), "app.vendor.example");
                    });
                    PopupPage page = new PopupPage(closeable: true);
                    page.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(page, animate: true);
                }
                return false;
            }
        }

        internal static async void RunStartUp()
        {
            // If any popup is already on screen, startup does nothing, so a second setup popup is
            // never stacked over the first.
            if (PopupNavigation.Instance.PopupStack.Count != 0)
            {
                return;
            }
            // The popup is not closeable, so the user cannot dismiss it while setup runs. It is
            // kept in page so the offline branch can remove this exact instance.
            PopupPage page = new PopupPage(closeable: false);
            page.setLabelText("Setting things up...", true);
            await PopupNavigation.Instance.PushAsync(page);
            await Task.Delay(TimeSpan.FromSeconds(2));
            // The product rows are read once, before connectivity is known. Their count decides
            // the next page in both the online and offline branches.
            List<DalvotraProduct> details = (from x in App.connection.Table<DalvotraProduct>()
                                             select x).ToList();
            if (await HasInternetWithRetries())
            {
                // With a stored userToken the server is probed further. Without one, the code
                // after this block refreshes authToken and always ends on AccountPage.
                if (CrossSecureStorage.Current.HasKey("userToken"))
                {
                    try
                    {
                        DalvotraWebServer country = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.vendor.example/v2/locations/countries"));
                        // A null country list is treated as invalid: the else branch removes
                        // userToken. If the lookup throws instead, the catch below runs.
                        if (country.countries != null)
                        {
                            tokenResponse t = await Task.Run(() => DependencyService.Get<IAuth>().getGuestToken("tv-tower-data"));
                            // Only a guest token of "failed" triggers re-authentication with the
                            // stored client id and secret. A successful guest token is not stored
                            // here.
                            if (t.access_token == "failed")
                            {
                                string id = CrossSecureStorage.Current.GetValue("client_id");
                                string secret = CrossSecureStorage.Current.GetValue("client_secret");
                                tokenResponse tt = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));
                                // The null check comes first because calling Equals on a null
                                // access_token would throw.
                                if (tt.access_token != null && !tt.access_token.Equals("failed"))
                                {
                                    CrossSecureStorage.Current.SetValue("authToken", tt.access_token);
                                    App.towerDataManager.UpdateLocalTowerData();
                                }
                            }
                            // Any failure to pop the popup is ignored, so navigation still
                            // happens.
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch
                            {
                            }
                            // A half-second pause separates removing the popup from pushing the
                            // next page.
                            await Task.Delay(TimeSpan.FromSeconds(.5));
                            // Products plus the HasConnecT key lead to StartUp. Products without
                            // the key lead to GridPage. No products lead to CodeScannerPage. For
                            // example, three rows and no key push GridPage.
                            if (details.Count > 0 && CrossSecureStorage.Current.HasKey("HasConnecT"))
                            {
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(new StartUp(), false);
                            }
                            else if (details.Count > 0)
                            {
                                // The master menu is replaced before the detail page is pushed, so
                                // both carry the same "Invalid" state.
                                App.MasterDetailPage.Master = new Menu(new ConnectInformation(), "Invalid");
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(new ConnectInformation(), "Invalid", false), false);
                            }
                            else
                            {
                                App.MasterDetailPage.Master = new Menu(new ConnectInformation(), "Invalid");
                                await App.MasterDetailPage.Detail.Navigation.PushAsync(new CodeScannerPage(null), false);
                            }
                        }
                        else
                        {
                            string id = CrossSecureStorage.Current.GetValue("client_id");
                            string secret = CrossSecureStorage.Current.GetValue("client_secret");
                            tokenResponse tt2 = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));
                            if (tt2.access_token != null && !tt2.access_token.Equals("failed"))
                            {
                                CrossSecureStorage.Current.SetValue("authToken", tt2.access_token);
                            }
                            // userToken is deleted whether or not the auth call above succeeded,
                            // so the next launch skips this branch.
                            CrossSecureStorage.Current.DeleteKey("userToken");
                            try
                            {
                                await PopupNavigation.Instance.PopAsync();
                            }
                            catch
                            {
                            }
                            await Task.Delay(TimeSpan.FromSeconds(.5));
                            App.MasterDetailPage.Master = new Menu(new ConnectInformation(), "Invalid");
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new AccountPage(new ConnectInformation(), false, false, null, null, true, false));
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in the token branch re-authenticates and ends on
                        // AccountPage like the null-country path, but here userToken is kept.
                        string id = CrossSecureStorage.Current.GetValue("client_id");
                        string secret = CrossSecureStorage.Current.GetValue("client_secret");
                        tokenResponse tt3 = await Task.Run(() => DependencyService.Get<IAuth>().auth(id, secret));
                        if (tt3.access_token != null && !tt3.access_token.Equals("failed"))
                        {
                            CrossSecureStorage.Current.SetValue("authToken", tt3.access_token);
                        }
                        try
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                        catch
                        {
                        }
                        await Task.Delay(TimeSpan.FromSeconds(.5));
                        App.MasterDetailPage.Master = new Menu(new ConnectInformation(), "Invalid");
                        await App.MasterDetailPage.Detail.Navigation.PushAsync(new AccountPage(new ConnectInformation(), false, false, null, null, true, false));
                    }
                    // Returning here keeps the no-userToken code below from also running and
                    // pushing a second page.
                    return;
                }
                // With no userToken, a successful auth stores authToken and refreshes the tower
                // data. AccountPage is pushed either way.
                string id2 = CrossSecureStorage.Current.GetValue("client_id");
                string secret2 = CrossSecureStorage.Current.GetValue("client_secret");
                tokenResponse tt4 = await Task.Run(() => DependencyService.Get<IAuth>().auth(id2, secret2));
                if (tt4.access_token != null && !tt4.access_token.Equals("failed"))
                {
                    CrossSecureStorage.Current.SetValue("authToken", tt4.access_token);
                    App.towerDataManager.UpdateLocalTowerData();
                }
                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                catch
                {
                }
                await Task.Delay(TimeSpan.FromSeconds(.5));
                App.MasterDetailPage.Master = new Menu(new ConnectInformation(), "Invalid");
                await App.MasterDetailPage.Detail.Navigation.PushAsync(new AccountPage(new ConnectInformation(), false, false, null, null, true, false));
            }
            else
            {
                try
                {
                    // RemovePageAsync targets the setup popup itself rather than the top of the
                    // stack. An error popup pushed by HasInternetWithRetries on top of it
                    // therefore stays visible.
                    await PopupNavigation.Instance.RemovePageAsync(page);
                }
                catch
                {
                }
                await Task.Delay(TimeSpan.FromSeconds(.5));
                // Offline, the same three-way choice is made, except that no products leads to
                // AccountPage with its last flag set to true instead of the scanner page.
                if (details.Count > 0 && CrossSecureStorage.Current.HasKey("HasConnecT"))
                {
                    await App.MasterDetailPage.Detail.Navigation.PushAsync(new StartUp(), false);
                }
                else if (details.Count > 0)
                {
                    App.MasterDetailPage.Master = new Menu(new ConnectInformation(), "Invalid");
                    await App.MasterDetailPage.Detail.Navigation.PushAsync(new GridPage(new ConnectInformation(), "Invalid", false), false);
                }
                else
                {
                    App.MasterDetailPage.Master = new Menu(new ConnectInformation(), "Invalid");
                    await App.MasterDetailPage.Detail.Navigation.PushAsync(new AccountPage(new ConnectInformation(), false, false, null, null, true, true));
                }
            }
        }
    }
}
