using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Rollbar;
using Xamarin.Forms;

namespace Dalvotra
{
    /// <summary>
    /// The layout of the side menu that Menu.cs fills (there is no Menu.xaml): the My Devices,
    /// My Tools and My Dalvotra sections and the version label, and the fields for them.
    /// InitializeComponent and CheckInternetConnection were moved here from Menu.xaml.cs, which
    /// stays out of the build (its other members belong to another app's menu: MainMenu, IToast,
    /// App.WvAPI ...).
    /// </summary>
    public partial class Menu : ContentPage
    {
        StackLayout layout;
        Grid My_Antennas;
        Grid antennagrid;
        Grid My_Tools;
        Grid toolsgrid;
        Grid My_Dalvotra;
        Grid dalvotragrid;
        Label versionTag;

        // Set by Menu.cs.
        string imagePath;

        // Menu.cs creates these entries; OnAppearing (Menu.Appearing.cs) places them in toolsgrid.
        Image findDeviceImage;
        Label findDeviceLabel;
        Image quickStartImage;
        Label quickStartLabel;

        // Menu.cs shows the sign-in state in its text ("Login" / "Logout") when a
        // UserTokenMessage arrives; the menu layout has no place for it.
        Button registerButton = new Button();

        private void InitializeComponent()
        {
            Title = "Menu";
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 20, 0, 0) : new Thickness(0);

            layout = new StackLayout { Margin = new Thickness(0, 10, 0, 0) };

            //Devices, tools and company sections: a grey header, then the grid the entries go in
            My_Antennas = AddSection("My Devices", out antennagrid);
            My_Tools = AddSection("My Tools", out toolsgrid);
            My_Dalvotra = AddSection("My Dalvotra", out dalvotragrid);

            //Version label
            versionTag = new Label
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                TextColor = Color.FromHex("#8DC63F"),
                FontSize = 18,
                Margin = new Thickness(0, 0, 5, 0)
            };
            layout.Children.Add(versionTag);

            Content = layout;
        }

        Grid AddSection(string title, out Grid entries)
        {
            var header = new Grid { BackgroundColor = Color.FromHex("#d7d7d7") };
            var label = new Label
            {
                Text = title,
                TextColor = Color.FromHex("#0089CE"),
                FontSize = 20,
                Margin = new Thickness(20, 0, 0, 0)
            };
            Grid.SetColumn(label, 0);
            Grid.SetRow(label, 0);
            header.Children.Add(label);
            layout.Children.Add(header);

            entries = new Grid { Padding = new Thickness(32, 5, 0, 5), ColumnSpacing = 10 };
            layout.Children.Add(entries);
            return header;
        }

        /// <summary>
        /// Tries up to three times with arguments 3, 6 and 9; if the second or third try succeeds,
        /// the retry is reported to the support server before returning true. Returns false if all
        /// three fail or on an exception.
        /// </summary>
        internal static async Task<bool> CheckInternetConnection()
        {
            try
            {
                // The checks are synchronous calls, so each one runs on a worker thread and is
                // awaited, keeping the caller's thread free.
                var FirstCheck = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IDownloadFile>().CheckForInternet(3));
                if (FirstCheck.Equals("success"))
                {
                    return true;
                }
                else
                {
                    var SecondCheck = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IDownloadFile>().CheckForInternet(6));
                    if (SecondCheck.Equals("success"))
                    {
                        ErrorData errorData = new ErrorData()
                        {
                            ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "First internet retry: " + "6",
                        };
                        await Task.Run(() =>
                        {
                            Xamarin.Forms.DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.example");
                        });
                        return true;
                    }
                    else
                    {
                        var ThirdCheck = await Task.Run(() => Xamarin.Forms.DependencyService.Get<IDownloadFile>().CheckForInternet(9));
                        if (ThirdCheck.Equals("success"))
                        {
                            ErrorData errorData = new ErrorData()
                            {
                                ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "Second internet retry: " + "9",
                            };
                            await Task.Run(() =>
                            {
                                Xamarin.Forms.DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.example");
                            });
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                //Bool to display errors
                if (App.displayErrorMSG == true)
                {
                    //Print error to console
                    Console.WriteLine(ex.ToString());
                    ErrorData errorData = new ErrorData()
                    {
                        ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString(),
                    };
                    await Task.Run(() =>
                    {
                        Xamarin.Forms.DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.example");
                    });
                    //PopupPage error page
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }

                return false;
            }
        }
    }
}
