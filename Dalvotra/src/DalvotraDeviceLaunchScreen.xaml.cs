/*
 * Builds a device detail page in code on top of grids and a frame declared in XAML (grid,
 * statusgrid, hotkeygrid, dividerimage, menuimagecell). The constructor fills the version labels
 * from the ConnectInformation and lays out a header with back button, model name and logo. It
 * picks a device picture by model prefix and wires buttons that push popups or ask the platform
 * service for logs. Back navigation, whether by header tap or the hardware back button, puts a
 * fresh GridPage under this page and then pops, so the user lands on a rebuilt grid rather than
 * the earlier page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Auth;
using System.Net.Http;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Sockets;
using Rg.Plugins.Popup.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DalvotraDeviceLaunchScreen : ContentPage
    {
        /// <summary>
        /// Kept so both back paths can rebuild GridPage with the same device data and host address
        /// passed to the constructor.
        /// </summary>
        private ConnectInformation deviceInformation { get; set; }
        private string IP { get; set; }
        public string imagePath { get; set; }

        public DalvotraDeviceLaunchScreen(ConnectInformation information, string hostIP)
        {
            InitializeComponent();
            // Prefix for embedded resource names, so "Dalvotra.images." + "WLogoWhite.png" gives
            // the id "Dalvotra.images.WLogoWhite.png" read by ImageSource.FromResource.
            imagePath = "Dalvotra.images.";
            deviceInformation = information;
            IP = hostIP;

            // Given as a plain file name, not through imagePath, so it is not looked up as an
            // embedded resource.
            BackgroundImage = "Background960x1440.png";

            // information.model is also tested with StartsWith below, so it must be non-null for
            // the constructor to finish.
            Label modelName = new Label { Text = information.model, TextColor = Color.White, FontSize = 20, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(25, 0, 0, 0) };
            appversionName.Text = "App Version: " + information.app_version;
            bootversionName.Text = "Boot Version: " + information.boot_version;
            wifiversionName.Text = "WiFi Version: " + information.wifi_version;
            macaddressName.Text = "Mac Address: " + information.mac_address;

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            // Star widths split the header proportionally: on a 400-unit-wide page the columns get
            // 60, 240 and 100 units.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.60, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            grid.BackgroundColor = Color.FromHex("#6D6E71");


            Image logoImage = new Image
            {
                Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 5, 5),
                Opacity = 1.0
            };





            // Transparent frame sharing cell (0,0) with the back arrow; both get the same tap
            // recognizer, which widens the tap area.
            Frame backbutton = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
            };



            Image backbuttonimage = new Image
            {
                Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 5, 5, 5),
                Opacity = 1.0
            };

            Image menubuttonimage = new Image
            {
                Source = ImageSource.FromResource(imagePath + "MenuButtonWhite.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 20,


            };
            // menuimagecell comes from XAML and is only styled here; its tap opens the side menu
            // below.
            menuimagecell.Content = menubuttonimage;
            menuimagecell.HorizontalOptions = LayoutOptions.Start;
            menuimagecell.HeightRequest = 25;
            menuimagecell.WidthRequest = 25;
            menuimagecell.BackgroundColor = Color.Transparent;
            menuimagecell.Padding = new Thickness(0, 0, 5, 5);
            menuimagecell.HasShadow = false;

            dividerimage.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3) });


            // Children.Add(view, column, row): logo on the right, model name in the middle, back
            // controls on the left.
            grid.Children.Add(logoImage, 2, 0);
            grid.Children.Add(modelName, 1, 0);
            grid.Children.Add(backbutton, 0, 0);
            grid.Children.Add(backbuttonimage, 0, 0);

            // Two columns (25% picture, 75% controls) and five fixed-height rows, the last (55
            // units) holding the update button.
            statusgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
            statusgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });
            statusgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28, GridUnitType.Absolute) });
            statusgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18, GridUnitType.Absolute) });
            statusgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18, GridUnitType.Absolute) });
            statusgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18, GridUnitType.Absolute) });
            statusgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });

            Image deviceImage = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 10)
            };
            // Only models starting with "Carryout" or "Trav" get a picture; any other model leaves
            // the image without a source.
            if (information.model.StartsWith("Carryout"))
            {
                deviceImage.Source = ImageSource.FromResource(imagePath + "CarryoutLarge.png");
            }
            else if (information.model.StartsWith("Trav"))
            {
                deviceImage.Source = ImageSource.FromResource(imagePath + "Travler.png");
            }
            // Right and bottom bounds are exclusive here, so the picture covers column 0 only and
            // rows 0 through 3.
            statusgrid.Children.Add(deviceImage, 0, 1, 0, 4);

            Button getDebugVersionButton = new Button
            {
                Text = "Check for Update",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 15, 15),
                VerticalOptions = LayoutOptions.Center
            };
            // Placed in column 1, row 4, the 55-unit row.
            statusgrid.Children.Add(getDebugVersionButton, 1, 4);

            Button travCommandButton = new Button
            {
                Text = "Trav'ler Command",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 15, 15),
                VerticalOptions = LayoutOptions.Center
            };
            // Opens the command popup through the Rg.Plugins.Popup stack, passing the same device
            // data.
            travCommandButton.Clicked += async (s, e) =>
            {
                TravCommand page = new TravCommand(information);
                await PopupNavigation.Instance.PushAsync(page);
            };

            Button getLogsButton = new Button
            {
                Text = "Get Logs",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 15, 15),
                VerticalOptions = LayoutOptions.Center
            };
            // The platform implementation of IConnectInformation is resolved through
            // DependencyService; Task.Run moves the call off the UI thread and the handler awaits
            // its completion.
            getLogsButton.Clicked += async (s, e) =>
            {
                await Task.Run(() =>
                {
                    Xamarin.Forms.DependencyService.Get<IConnectInformation>().GetDebugArray(IP);
                });
            };
            // Despite the variable name, this is the "Check for Update" button; it opens the scan
            // popup.
            getDebugVersionButton.Clicked += async (s, e) =>
            {
                DalvotraScanPopup page = new DalvotraScanPopup(information);
                await PopupNavigation.Instance.PushAsync(page);
            };
            Image settingsimage = new Image
            {
                Source = ImageSource.FromResource(imagePath + "SettingsButton.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,

            };
            TapGestureRecognizer tappedSettings = new TapGestureRecognizer();
            settingsimage.GestureRecognizers.Add(tappedSettings);
            // Tapping the settings icon opens the device info change popup.
            tappedSettings.Tapped += async (s, e) =>
            {
                DalvotraChangeInfo page = new DalvotraChangeInfo(information);
                await PopupNavigation.Instance.PushAsync(page);
            };

            hotkeygrid.Children.Add(settingsimage, 0, 0);
            // The command button only appears for "Trav" models, which shifts the logs button: a
            // Trav model gets settings, command, logs in columns 0, 1, 2; any other model gets
            // settings and logs in columns 0 and 1.
            if (information.model.StartsWith("Trav"))
            {
                hotkeygrid.Children.Add(travCommandButton, 1, 0);
            }
            hotkeygrid.Children.Add(getLogsButton, information.model.StartsWith("Trav") ? 2 : 1, 0);

            // One recognizer shared by the arrow image and its frame, so a tap on either runs the
            // same handler.
            TapGestureRecognizer tappedBackButton = new TapGestureRecognizer();
            backbuttonimage.GestureRecognizers.Add(tappedBackButton);
            backbutton.GestureRecognizers.Add(tappedBackButton);
            tappedBackButton.Tapped += async (s, e) => {

                // Inserting the new GridPage directly beneath this page before popping makes the
                // pop reveal it instead of whatever page was pushed earlier.
                GridPage page = new GridPage(deviceInformation, IP, false);
                Navigation.InsertPageBefore(page, this);
                await Navigation.PopAsync();
            };

            TapGestureRecognizer tappedLineMenuCell = new TapGestureRecognizer();
            menuimagecell.GestureRecognizers.Add(tappedLineMenuCell);
            menubuttonimage.GestureRecognizers.Add(tappedLineMenuCell);


            // Opens the side menu by setting IsPresented on the app-wide MasterDetailPage.
            tappedLineMenuCell.Tapped += async (s, e) => {
                App.MasterDetailPage.IsPresented = true;

            };
        }

        /// <summary>
        /// Hardware back button repeats the header back logic; PopAsync is not awaited because this
        /// override must return synchronously, and returning true tells the platform the press is
        /// handled so it does not pop again by itself.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            GridPage page = new GridPage(deviceInformation, IP, false);
            Navigation.InsertPageBefore(page, this);
            Navigation.PopAsync();
            return true;
        }
    }

}
