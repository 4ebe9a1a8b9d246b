/*
 * Builds a settings screen in code for a connected device: a header bar and a six-column grid that
 * lists the admin password, the 2.4 GHz and guest network names, a masked password and the
 * security mode, the connection IP and an Advanced Settings link. The values come from the
 * ConnectInformation passed in and from Application.Current.Properties. Edit icons open change
 * popups through Rg.Plugins.Popup and set getinfo. A 3-second poll started in OnAppearing then
 * copies the stored password, SSID and IP back into the labels once no popup is open. The tap
 * handlers share the ButtonClicked flag to ignore repeat taps. Back, by icon or hardware key, runs
 * NavigateToLaunchScreen, which probes for the device, picks the next page from the result and
 * puts it in place of this page.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace Dalvotra
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SettingsPopup : ContentPage
  {
    /// <summary>
    /// Connection details handed to the constructor; the tap handlers pass it to each change popup,
    /// and NavigateToLaunchScreen takes its starting IP from it.
    /// </summary>
    public ConnectInformation connectInfoProp { get; set; }
    /// <summary>
    /// Prefix for embedded resource ids; each ImageSource.FromResource call appends a file name to
    /// it.
    /// </summary>
    public string imagePath { get; set; }
    public ConnectInformation connect { get; set; }
    /// <summary>
    /// Shared debounce flag for every tap handler and the hardware back key: a handler runs only
    /// while it is false, sets it to true, and clears it later or on failure.
    /// </summary>
    public bool ButtonClicked { get; set; } = false;
    /// <summary>
    /// Set once a change popup has been opened; IpCheck reads it to decide whether to reload the
    /// labels from the stored properties.
    /// </summary>
    public bool getinfo { get; set; } = false;


    public SettingsPopup(ConnectInformation connectInformation)
    {
      try
      {
        // Must run first, because the grid and layout fields used below are only created by it.
        InitializeComponent();
        connectInfoProp = connectInformation;
        imagePath = "Dalvotra.images.";
        // Set as a plain file name rather than through FromResource, so it is resolved as a
        // platform image file, not an embedded resource.
        BackgroundImage = "Background960x1440.png";
        grid.RowDefinitions.Add(new RowDefinition { Height = 45 });
        // Star widths are proportional, so the three header columns take 15%, 60% and 25% of the
        // width; the logo goes in the last and the back button in the first.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.60, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
        grid.BackgroundColor = Color.FromHex("#6D6E71");

        // Font size scales with the screen width in device-independent units; for example, a width
        // of 1080 at density 3 gives 360 × 0.125 / 3 × 0.80 = 12.
        var currentDevicefontsize = (App.ScreenWidth / App.PixelDensity) * .125 / 3 * .80;
        ButtonClicked = false;

        Image DalvotraLogo = new Image { Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"), Aspect = Aspect.Fill, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 5, 5, 5), Opacity = 1};
        Frame backButtonFrame = new Frame { BackgroundColor = Color.Transparent, HasShadow = false };
        Image backButton = new Image { Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"), Aspect = Aspect.Fill, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(5, 5, 5, 5), Opacity = 1 };
        Label settingsLabel = new Label() { Text = "Settings", TextColor = Color.White, FontSize = App.fontSize + 5, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(25, 0, 0, 0) };
        Image menuButton = new Image { Source = ImageSource.FromResource(imagePath + "MenuButtonWhite.png"), Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, HeightRequest = 20 };
        grid.Children.Add(DalvotraLogo, 2, 0);
        // The transparent frame and the back image share cell 0,0 and get the same tap recognizer
        // below, so a tap on either one navigates back; the image is added last and so draws on
        // top.
        grid.Children.Add(backButtonFrame, 0, 0);
        grid.Children.Add(backButton, 0, 0);

        Image TogoLogo = new Image { Source = ImageSource.FromResource(imagePath + "TogoLogoWhite.png"), Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        Label label = new Label() { 
          Text = "Settings", 
          FontAttributes = FontAttributes.Bold, 
          FontSize = App.fontSize + 5, 
          TextColor = Color.FromHex("#565656"), 
          HorizontalOptions = LayoutOptions.Center, 
          VerticalOptions = LayoutOptions.Center 
          
        };
        Image image = new Image { Source = ImageSource.FromResource(imagePath + "Settings.png"), Aspect = Aspect.Fill, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        Grid seperator1 = new Grid { BackgroundColor = DalvotraColors.DalvotraBlue() };
        seperator1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        Label AdminPasswordHeaderLabel = new Label() { Text = "Admin Password", TextColor = DalvotraColors.DalvotraBlue(), FontSize = currentDevicefontsize, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };

        Label AdminPasswordLabel = new Label() { TextColor = Color.FromHex("#565656"), FontSize = currentDevicefontsize, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
        // The Properties indexer throws if the key is missing, and `as string` gives null for a
        // non-string value; a throw here lands in the constructor's catch and leaves the page
        // partly built.
        AdminPasswordLabel.Text = Application.Current.Properties["password"] as string;
        
        Image AdminPasswordEditImage = new Image { Source = ImageSource.FromResource(imagePath + "Edit.png"), Aspect = Aspect.Fill, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };
        
        TapGestureRecognizer AdminPasswordTap = new TapGestureRecognizer();
        AdminPasswordTap.Tapped += async (sender, e) =>
        {
          // Debounce: the first tap sets the flag, and a one-shot timer clears it a second later,
          // whether the push succeeds or fails.
          if (ButtonClicked == false)
          {
            ButtonClicked = true;
            try
            {
              // The push returns once the popup is shown, not when it closes, which is why the
              // refresh in IpCheck waits until the popup stack is empty.
              await PopupNavigation.Instance.PushAsync(new ChangeAdminPopup(connectInfoProp));
              getinfo = true;

              // Returning false from the callback makes Device.StartTimer fire only once.
              Device.StartTimer(TimeSpan.FromSeconds(1), () =>
              {
                ButtonClicked = false;
                return false;
              });
            }
            catch(Exception ex)
            {
              // Every failure is logged to Rollbar; the error popup is shown only when
              // App.displayErrorMSG is set.
              Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
              if (App.displayErrorMSG == true)
              {
                Console.WriteLine(ex.ToString());
                PopupPage popupPage = new PopupPage(true);
                popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                await PopupNavigation.Instance.PushAsync(popupPage);
              }
              Device.StartTimer(TimeSpan.FromSeconds(1), () =>
              {
                ButtonClicked = false;
                return false;
              });
            }
          }
        };
        AdminPasswordEditImage.GestureRecognizers.Add(AdminPasswordTap);
        Label widFrequency2GhzLabel = new Label() { Text = "2.4 GHz Network", FontSize = currentDevicefontsize, TextColor = DalvotraColors.DalvotraBlue(), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start };
        Label widFrequency2GhzGuestLabel = new Label() { Text = "2.4 GHz Guest Network", FontSize = currentDevicefontsize, TextColor = DalvotraColors.DalvotraBlue(), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start };
        Image _Wid2GhzEditImage = new Image { Source = ImageSource.FromResource(imagePath + "Edit.png"), Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
        Image _Guest2GhzEditImage = new Image { Source = ImageSource.FromResource(imagePath + "Edit.png"), Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
        TapGestureRecognizer _Wid2GhzTap = new TapGestureRecognizer();
        // Same debounce and error handling as the admin-password tap, but it opens the network
        // change popup with the "2.4" argument.
        _Wid2GhzTap.Tapped += async (sender, e) =>
        {
          if (ButtonClicked == false)
          {
            ButtonClicked = true;
            try
            {
              await PopupNavigation.Instance.PushAsync(new ChangeNetworkInfoPopup(connectInfoProp, "2.4"));
              getinfo = true;

              Device.StartTimer(TimeSpan.FromSeconds(1), () =>
              {
                ButtonClicked = false;
                return false;
              });
            }
            catch (Exception ex)
            {
              Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
              if (App.displayErrorMSG == true)
              {
                Console.WriteLine(ex.ToString());
                PopupPage popupPage = new PopupPage(true);
                popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                await PopupNavigation.Instance.PushAsync(popupPage);
              }

              Device.StartTimer(TimeSpan.FromSeconds(1), () =>
              {
                ButtonClicked = false;
                return false;
              });
            }
          }
        };
        TapGestureRecognizer _Guest2GhzTap = new TapGestureRecognizer();
        // Same as the 2.4 GHz tap, but it passes "Guest" so the popup targets the guest network.
        _Guest2GhzTap.Tapped += async (sender, e) =>
        {
          if (ButtonClicked == false)
          {
            ButtonClicked = true;
            try
            {
              await PopupNavigation.Instance.PushAsync(new ChangeNetworkInfoPopup(connectInfoProp, "Guest"));
              getinfo = true;

              Device.StartTimer(TimeSpan.FromSeconds(1), () =>
              {
                ButtonClicked = false;
                return false;
              });
            }
            catch (Exception ex)
            {

              Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
              if (App.displayErrorMSG == true)
              {
                Console.WriteLine(ex.ToString());
                PopupPage popupPage = new PopupPage(true);
                popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                await PopupNavigation.Instance.PushAsync(popupPage);
              }
              Device.StartTimer(TimeSpan.FromSeconds(1), () =>
              {
                ButtonClicked = false;
                return false;
              });
            }
          }
        };
        _Wid2GhzEditImage.GestureRecognizers.Add(_Wid2GhzTap);
        _Guest2GhzEditImage.GestureRecognizers.Add(_Guest2GhzTap);
        Label ssidLabel = new Label { Text= "Network Name (SSID)", TextColor = DalvotraColors.DalvotraBlue(), FontSize = currentDevicefontsize, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
        Label ssidLabel2 = new Label { Text = "Network Name (SSID)", TextColor = DalvotraColors.DalvotraBlue(), FontSize = currentDevicefontsize, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
        // A null connectInformation or a null auth, wifi2ghz or guest2ghz member throws here, and
        // the constructor's catch handles it.
        Label networkNameValueLabel = new Label {                   
          Text = connectInfoProp.auth.wifi2ghz.ssid,
          TextColor = Color.FromHex("#565656"), 
          FontSize = currentDevicefontsize, 
          HorizontalOptions = LayoutOptions.Start, 
          VerticalOptions = LayoutOptions.Center 
        };
        Label networkNameValueGuestLabel = new Label
        {
          Text = connectInfoProp.auth.guest2ghz.ssid,
          TextColor = Color.FromHex("#565656"),
          FontSize = currentDevicefontsize,
          HorizontalOptions = LayoutOptions.Start,
          VerticalOptions = LayoutOptions.Center
        };
        Label passLabel = new Label { Text = "Password", TextColor = DalvotraColors.DalvotraBlue(), FontSize = currentDevicefontsize, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
        Label passLabel2 = new Label { Text = "Password", TextColor = DalvotraColors.DalvotraBlue(), FontSize = currentDevicefontsize, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
        // The Wi-Fi passwords are never read; both value labels show this fixed mask of eight
        // asterisks.
        Label passwordValueLabel = new Label
        {
          Text = "********",
          TextColor = Color.FromHex("#565656"),
          FontSize = currentDevicefontsize,
          HorizontalOptions = LayoutOptions.Start,
          VerticalOptions = LayoutOptions.Center
        };
        Label passwordValueGuestLabel = new Label
        {
          Text = "********",
          TextColor = Color.FromHex("#565656"),
          FontSize = currentDevicefontsize,
          HorizontalOptions = LayoutOptions.Start,
          VerticalOptions = LayoutOptions.Center
        };

        

        Label secLabel = new Label { Text = "Security", FontSize = currentDevicefontsize, TextColor = DalvotraColors.DalvotraBlue(), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };

        Label secLabel2 = new Label { Text = "Security", FontSize = currentDevicefontsize, TextColor = DalvotraColors.DalvotraBlue(), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };

        Label encrypt = new Label { FontSize = currentDevicefontsize, Text = connectInfoProp.auth.wifi2ghz.encrypt, TextColor = Color.FromHex("#565656"), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
        Label encryptGuest = new Label { FontSize = currentDevicefontsize, Text = connectInfoProp.auth.guest2ghz.encrypt, TextColor = Color.FromHex("#565656"), HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };

        Label IPAddressHeaderLabel = new Label() { Text = "IP Address", TextColor = DalvotraColors.DalvotraBlue(), FontSize = currentDevicefontsize, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };

        // Reads the same ConnectIP property that IpCheck reloads and that NavigateToLaunchScreen
        // probes first.
        Label IPAddressValueLabel = new Label() { Text = Application.Current.Properties["ConnectIP"] as string, TextColor = Color.FromHex("#565656"), FontSize = currentDevicefontsize, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
        Button closeButton = new Button { Text = "Close", TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), CornerRadius = 10, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
        Image AdvSettingsIcon = new Image { Source = ImageSource.FromResource(imagePath + "AdvancedSettings.png"), Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        // Slightly smaller than the other text; with the 12-point example above this gives 10.2.
        Label AdvSettings = new Label { Text = "Advanced Settings", TextColor = Color.FromHex("#565656"), FontSize = currentDevicefontsize*.85, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        TapGestureRecognizer tapped = new TapGestureRecognizer();
        // Opens Advanced Settings on the master-detail Detail stack, closes the flyout and runs
        // IpCheck once right away; its return value is ignored here.
        tapped.Tapped += async (sender, e) =>
        {
          if (ButtonClicked == false)
          {
            ButtonClicked = true;
            try
            {
              // Passes the constructor argument directly rather than connectInfoProp; both hold
              // the same reference unless connectInfoProp is reassigned.
              await App.MasterDetailPage.Detail.Navigation.PushAsync(new AdvancedSettings(connectInformation));
              App.MasterDetailPage.IsPresented = false;
              IpCheck();

              Device.StartTimer(TimeSpan.FromSeconds(1), () =>
              {
                ButtonClicked = false;
                return false;
              });
            }
            catch (Exception ex)
            {

              Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
              if (App.displayErrorMSG == true)
              {
                Console.WriteLine(ex.ToString());
                PopupPage popupPage = new PopupPage(true);
                popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                await PopupNavigation.Instance.PushAsync(popupPage);
              }
              Device.StartTimer(TimeSpan.FromSeconds(1), () =>
              {
                ButtonClicked = false;
                return false;
              });
            }
          }
        };
        AdvSettingsIcon.GestureRecognizers.Add(tapped);
        // Six proportional columns at 10%, 10%, 10%, 40%, 20% and 10%; headers start in column 1,
        // field names in column 2, values in column 3 and edit icons in column 4.
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.10, GridUnitType.Star) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.10, GridUnitType.Star) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.10, GridUnitType.Star) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.40, GridUnitType.Star) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.20, GridUnitType.Star) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.10, GridUnitType.Star) });

        // The two branches build the same 33 rows and placements. The TH2 branch differs only in a
        // 30-unit row 27 under the IP value (instead of 20) and a two-column span for the Advanced
        // Settings caption. A null variant takes the first branch.
        if (connectInformation.variant != "TH2")
        {
          
          // Row index map: 1 title, 2 settings image, 4 separator, 7–8 admin password, 10–16 the
          // 2.4 GHz block, 18–24 the guest block, 26–27 IP address, and 30–31 the Advanced
          // Settings icon and caption.
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });// Admin Password
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });// 2.4 ghz network 
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });// 2.4 ghz guest network 
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });// IP Address
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });// Advanced Settings
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });


          // Grid.Children.Add takes the column before the row, so this places the title in column
          // 0, row 1.
          layout.Children.Add(label, 0, 1);
          layout.Children.Add(image, 0, 2);
          layout.Children.Add(seperator1, 1, 4);
          Grid.SetColumnSpan(label, 6);
          Grid.SetColumnSpan(image, 6);
          // The title and image span all six columns, while the separator covers columns 1 to 4
          // and leaves a margin column on each side.
          Grid.SetColumnSpan(seperator1, 4);
          layout.Children.Add(AdminPasswordHeaderLabel, 1, 7);
          layout.Children.Add(AdminPasswordEditImage, 4, 7);
          layout.Children.Add(AdminPasswordLabel, 2, 8);
          Grid.SetColumnSpan(AdminPasswordHeaderLabel, 3);
          Grid.SetColumnSpan(AdminPasswordLabel, 2);

          layout.Children.Add(widFrequency2GhzLabel, 1, 10);
          layout.Children.Add(_Wid2GhzEditImage, 4, 10);
          layout.Children.Add(ssidLabel, 2, 11);
          layout.Children.Add(networkNameValueLabel, 3, 12);
          layout.Children.Add(passLabel, 2, 13);
          layout.Children.Add(passwordValueLabel, 3, 14);
          layout.Children.Add(secLabel, 2, 15);
          layout.Children.Add(encrypt, 3, 16);
          Grid.SetColumnSpan(widFrequency2GhzLabel, 3);
          Grid.SetColumnSpan(ssidLabel, 3);
          Grid.SetColumnSpan(networkNameValueLabel, 2);
          Grid.SetColumnSpan(passLabel, 2);
          Grid.SetColumnSpan(passwordValueLabel, 2);
          Grid.SetColumnSpan(secLabel, 2);
          Grid.SetColumnSpan(encrypt, 2);


          layout.Children.Add(widFrequency2GhzGuestLabel, 1, 18);
          layout.Children.Add(_Guest2GhzEditImage, 4, 18);
          layout.Children.Add(ssidLabel2, 2, 19);
          layout.Children.Add(networkNameValueGuestLabel, 3, 20);
          layout.Children.Add(passLabel2, 2, 21);
          layout.Children.Add(passwordValueGuestLabel, 3, 22);
          layout.Children.Add(secLabel2, 2, 23);
          layout.Children.Add(encryptGuest, 3, 24);
          Grid.SetColumnSpan(widFrequency2GhzGuestLabel, 3);
          Grid.SetColumnSpan(ssidLabel2, 3);
          Grid.SetColumnSpan(networkNameValueGuestLabel, 2);
          Grid.SetColumnSpan(passLabel2, 2);
          Grid.SetColumnSpan(passwordValueGuestLabel, 2);
          Grid.SetColumnSpan(secLabel2, 2);
          Grid.SetColumnSpan(encryptGuest, 2);

          layout.Children.Add(IPAddressHeaderLabel, 1, 26);
          layout.Children.Add(IPAddressValueLabel, 2, 27);
          Grid.SetColumnSpan(IPAddressHeaderLabel, 3);
          Grid.SetColumnSpan(IPAddressValueLabel, 2);
          layout.Children.Add(AdvSettingsIcon, 3, 30);
          layout.Children.Add(AdvSettings, 3, 31);
        }
        else
        {
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });// Admin Password
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });// 2.4 ghz network 
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });// 2.4 ghz guest network
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });// IP Address
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });// Advanced Settings
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
          layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });


          layout.Children.Add(label, 0, 1);
          layout.Children.Add(image, 0, 2);
          layout.Children.Add(seperator1, 1, 4);
          Grid.SetColumnSpan(label, 6);
          Grid.SetColumnSpan(image, 6);
          Grid.SetColumnSpan(seperator1, 4);
          layout.Children.Add(AdminPasswordHeaderLabel, 1, 7);
          layout.Children.Add(AdminPasswordEditImage, 4, 7);
          layout.Children.Add(AdminPasswordLabel, 2, 8);
          Grid.SetColumnSpan(AdminPasswordHeaderLabel, 3);
          Grid.SetColumnSpan(AdminPasswordLabel, 2);

          layout.Children.Add(widFrequency2GhzLabel, 1, 10);
          layout.Children.Add(_Wid2GhzEditImage, 4, 10);
          layout.Children.Add(ssidLabel, 2, 11);
          layout.Children.Add(networkNameValueLabel, 3, 12);
          layout.Children.Add(passLabel, 2, 13);
          layout.Children.Add(passwordValueLabel, 3, 14);
          layout.Children.Add(secLabel, 2, 15);
          layout.Children.Add(encrypt, 3, 16);
          Grid.SetColumnSpan(widFrequency2GhzLabel, 3);
          Grid.SetColumnSpan(ssidLabel, 3);
          Grid.SetColumnSpan(networkNameValueLabel, 2);
          Grid.SetColumnSpan(passLabel, 2);
          Grid.SetColumnSpan(passwordValueLabel, 2);
          Grid.SetColumnSpan(secLabel, 2);
          Grid.SetColumnSpan(encrypt, 2);


          layout.Children.Add(widFrequency2GhzGuestLabel, 1, 18);
          layout.Children.Add(_Guest2GhzEditImage, 4, 18);
          layout.Children.Add(ssidLabel2, 2, 19);
          layout.Children.Add(networkNameValueGuestLabel, 3, 20);
          layout.Children.Add(passLabel2, 2, 21);
          layout.Children.Add(passwordValueGuestLabel, 3, 22);
          layout.Children.Add(secLabel2, 2, 23);
          layout.Children.Add(encryptGuest, 3, 24);
          Grid.SetColumnSpan(widFrequency2GhzGuestLabel, 3);
          Grid.SetColumnSpan(ssidLabel2, 3);
          Grid.SetColumnSpan(networkNameValueGuestLabel, 2);
          Grid.SetColumnSpan(passLabel2, 2);
          Grid.SetColumnSpan(passwordValueGuestLabel, 2);
          Grid.SetColumnSpan(secLabel2, 2);
          Grid.SetColumnSpan(encryptGuest, 2);

          layout.Children.Add(IPAddressHeaderLabel, 1, 26);
          layout.Children.Add(IPAddressValueLabel, 2, 27);
          Grid.SetColumnSpan(IPAddressHeaderLabel, 3);
          Grid.SetColumnSpan(IPAddressValueLabel, 2);
          layout.Children.Add(AdvSettingsIcon, 3, 30);
          layout.Children.Add(AdvSettings, 3, 31);
          Grid.SetColumnSpan(AdvSettings, 2);
        }

        TapGestureRecognizer menuButtonSStap1 = new TapGestureRecognizer();
        // OpenMenu only opens the master flyout.
        menuButtonSStap1.Tapped += OpenMenu;
        TapGestureRecognizer backButtonSStap1 = new TapGestureRecognizer();
        backButtonSStap1.Tapped += (sender, e) =>
        {
          if (ButtonClicked == false)
          {
            ButtonClicked = true;
            // ButtonClicked is reset on this path only if navigation fails, so otherwise later
            // taps stay blocked until the page is replaced.
            NavigateToLaunchScreen();
          }
        };
        menuButton.GestureRecognizers.Add(menuButtonSStap1);
        backButton.GestureRecognizers.Add(backButtonSStap1);
        // One recognizer instance serves both views, so either one runs the same debounced
        // handler.
        backButtonFrame.GestureRecognizers.Add(backButtonSStap1);

        // The refresh poll runs every 3 s while this page is shown. OnAppearing starts it and
        // OnDisappearing stops it.
        refreshLabels = IpCheck;

        //function to refresh the displayed settings after a change popup has closed
        bool IpCheck()
        {
          // Device.StartTimer runs this on the UI thread, so setting label text here is allowed.
          // getinfo is never cleared here, so after the first popup every later tick with no popup
          // open rewrites all three labels. Returning true keeps the timer repeating; the
          // generation check in OnAppearing is what stops it.
          if (getinfo == true && PopupNavigation.Instance.PopupStack.Count == 0)
          {

            AdminPasswordLabel.Text = Application.Current.Properties["password"] as string;
            // Only the 2.4 GHz SSID label is reloaded, from the "ssid" property; the guest labels
            // keep the values set at construction.
            networkNameValueLabel.Text = Application.Current.Properties["ssid"] as string;
            IPAddressValueLabel.Text = Application.Current.Properties["ConnectIP"] as string;
          }
          return true;
        };
      }
      catch (Exception ex)
      {
        // Runs for any failure while building the page; refreshLabels may then still be null, and
        // OnAppearing checks for that.
        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
        if (App.displayErrorMSG == true)
        {
          Console.WriteLine(ex.ToString());
          PopupPage popupPage = new PopupPage(true);
          popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
          // Not awaited because a constructor cannot await; the push is started and left to finish
          // on its own.
          PopupNavigation.Instance.PushAsync(popupPage);
        }
      }
    }

    /// <summary>
    /// Checks connectivity up to three times through the platform IDownloadFile service, with
    /// arguments 3, 6 and 9, and returns true on the first "success". A success on a retry also
    /// sends a report naming the phone and which retry worked. A null result makes Equals throw,
    /// which the catch turns into false.
    /// </summary>
    async Task<bool> DoIHaveInternet()
    {

    try
    {
      string networkObj = DependencyService.Get<IDownloadFile>().CheckForInternet(3);
      if (networkObj.Equals("success"))
      {
        return true;
      }
      networkObj = DependencyService.Get<IDownloadFile>().CheckForInternet(6);
      if (networkObj.Equals("success"))
      {
        ErrorData errorData = new ErrorData();
        errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "First internet retry: " + "6";
        // The report is sent inside Task.Run so the synchronous platform call does not block the
        // caller's thread.
        await Task.Run(() =>
        {
          DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");
        });
        return true;
      }

      networkObj = DependencyService.Get<IDownloadFile>().CheckForInternet(9);
      if (networkObj.Equals("success"))
      {
        ErrorData errorData = new ErrorData();
        errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + "Second internet retry: " + "9";
        await Task.Run(() =>
        {
          DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");
        });
        return true;
      }
      return false;
    }
    catch (Exception e)
    {
      // Logged to Rollbar in every case; the report and the error popup only follow when
      // App.displayErrorMSG is set.
      Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
      if (App.displayErrorMSG == true)
      {
        Console.WriteLine(e.ToString());
        ErrorData errorData = new ErrorData();
        errorData.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + e.ToString();

        await Task.Run(() =>
        {
          DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(JsonConvert.SerializeObject(errorData), "app.dalvotra.example");
        });

        PopupPage popupPage = new PopupPage(true);
        popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
        await PopupNavigation.Instance.PushAsync(popupPage);
      }
      return false;
    }
    }

  /// <summary>
  /// Opens the IP change popup without awaiting it and sets getinfo, so the poll reloads the labels
  /// after that popup closes.
  /// </summary>
  private void IPAddress_Tapped(object sender, EventArgs e)
    {
      PopupNavigation.Instance.PushAsync(new ChangeIPAddressPopup(connectInfoProp));
      getinfo = true;
    }

    /// <summary>
    /// Same as the admin-password edit icon, but without the ButtonClicked debounce.
    /// </summary>
    private void AdminPassword_Tapped(object sender, EventArgs e)
    {
      PopupNavigation.Instance.PushAsync(new ChangeAdminPopup(connectInfoProp));
      getinfo = true;
    }

    /// <summary>
    /// Pops the topmost popup with animation; any exception from PopAsync is swallowed.
    /// ButtonClicked is not cleared on this path.
    /// </summary>
    async void CancelButton_Clicked(object sender, EventArgs e)
    {
      if (ButtonClicked == false)
      {
        ButtonClicked = true;
        try
        {
          await PopupNavigation.Instance.PopAsync(true);
        }
        catch
        {
        }
      }
    }


    /// <summary>
    /// Holds IpCheck once the constructor has finished; OnAppearing calls it on each timer tick.
    /// </summary>
    private Func<bool> refreshLabels;
    /// <summary>
    /// Incremented on every appear and disappear; a running timer keeps going only while the value
    /// it captured still matches.
    /// </summary>
    private int refreshGeneration;

    protected override void OnAppearing()
    {
      base.OnAppearing();
      if (refreshLabels != null)
      {
        // For example, the first appearance sets 1 and timer A captures 1; leaving the page sets
        // 2, and A's next tick sees 1 ≠ 2 and returns false. Showing the page again sets 3 and
        // starts a new timer, so at most one poll runs at a time.
        int generation = ++refreshGeneration;
        // The && stops evaluation early, so a stale timer stops without calling refreshLabels.
        Device.StartTimer(TimeSpan.FromSeconds(3), () => generation == refreshGeneration && refreshLabels());
      }
    }
    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      // Invalidates the running poll; it stops on its next tick rather than at once.
      refreshGeneration++;
    }
    /// <summary>
    /// Returning true consumes the hardware back key, so the default pop never happens. It is
    /// ignored while ButtonClicked is set; otherwise it runs the same launch-screen logic as the
    /// back icon.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
      if (ButtonClicked == false)
      {
        ButtonClicked = true;
        NavigateToLaunchScreen();
      }
        return true;
    }
    /// <summary>
    /// Opens the master-detail flyout; the sender and event arguments are not used.
    /// </summary>
    internal static async void OpenMenu(object sender, EventArgs e)
    {
      App.MasterDetailPage.IsPresented = true;
    }
    /// <summary>
    /// Shows a loading popup, works out the connection state and replaces this page with the
    /// matching next page. Any exception clears ButtonClicked, removes the loading popup and
    /// reports the error.
    /// </summary>
    async void NavigateToLaunchScreen()
    {
      PopupPage loadingPopup = null;
      try
      {
        loadingPopup = new PopupPage(true);
        loadingPopup.setLabelText("Loading...", true);
        await PopupNavigation.Instance.PushAsync(loadingPopup);

        // Defaults used when no device answers: the IP of the current connection and an empty
        // ConnectInformation, with the state left at 1.
        string ipAddress = connectInfoProp.IP;
        string hostIP = null;
        ConnectInformation connect = new ConnectInformation();
        // Read outside the inner try, so a missing "password" key goes to the outer catch, not to
        // the subnet scan.
        string password = Application.Current.Properties["password"] as string;
        //1 = admin, 2 = user, 3 = login required
        int connectionState = 1;
        try
        {
          hostIP = Application.Current.Properties["ConnectIP"] as string;
          // A device counts as found only when the first probe path does not answer "Invalid" and
          // the second probe path does answer "Invalid". If either test fails, the state stays 1
          // and no scan runs.
          if (await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico")) != "Invalid")
          {
            if ((await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"))).Equals("Invalid"))
            {
              connect = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));
              // The stored password is checked against the device; "Invalid" means a login is
              // needed (state 3), anything else gives state 2.
              if (connect.ValidPassword.Equals("Invalid"))
              {
                connectionState = 3;
              }
              else
              {
                connectionState = 2;
              }
              ipAddress = hostIP;
              // The found address and the stored password are written into the fetched object so
              // the next page receives them.
              connect.admin_Password = password;
              connect.IP = hostIP;
            }
          }
        }
        catch (Exception)
        {
          //look for the device on the common addresses of the current network
          string deviceIP = await Task.Run(() => DependencyService.Get<IIPAddressManager>().GetIPAddress());
          // The scan runs only when the stored-IP attempt threw. It keeps the phone's first three
          // octets and tries the suffixes in order, so a.b.c.d is tried as a.b.c.1, then a.b.c.99,
          // then a.b.c.100.
          if (deviceIP != "Invalid")
          {
            // An address with fewer than three dots makes the octet indexing below throw, which
            // the outer catch handles.
            string[] octets = deviceIP.Split('.');
            int index = 0;
            bool done = false;
            List<string> hostSuffixes = new List<string> { "1", "99", "100" };
            while (!done)
            {
              hostIP = octets[0] + "." + octets[1] + "." + octets[2] + "." + hostSuffixes[index];
              // Uses the same two-probe test as the stored-IP attempt.
              if (await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico")) != "Invalid")
              {
                if ((await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"))).Equals("Invalid"))
                {
                  connect = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));
                  if (connect.ValidPassword.Equals("Invalid"))
                  {
                    connectionState = 3;
                  }
                  else
                  {
                    connectionState = 2;
                  }
                  ipAddress = hostIP;
                  connect.admin_Password = password;
                  connect.IP = hostIP;
                  done = true;
                }
              }
              // Moves to the next suffix; after the third miss the loop ends with the state still
              // 1.
              if (!done)
              {
                index++;
                if (index >= hostSuffixes.Count)
                {
                  done = true;
                }
              }
            }
          }
        }

        if (connectionState == 1)
        {
          // Counts the rows in the local product table: if there are any, the grid page opens;
          // otherwise the add-device page opens.
          if (App.connection.Table<DalvotraProduct>().Select(x => x).ToList().Count > 0)
          {
            // Inserting the new page below this one and then popping makes it replace this page on
            // the stack, so back does not return here.
            Navigation.InsertPageBefore(new GridPage(connect, ipAddress, true), this);
          }
          else
          {
            Navigation.InsertPageBefore(new AddDevicePage(true, connect), this);
          }
          await Navigation.PopAsync();
          // The flyout menu is rebuilt with the chosen connection before the loading popup is
          // closed; a failure while popping the popup is swallowed.
          App.MasterDetailPage.Master = new Menu(connect, ipAddress);
          try
          {
            await PopupNavigation.Instance.PopAsync(true);
          }
          catch
          {
          }
        }
        else if (connectionState == 2)
        {
          // State 2 (device found, password accepted) replaces this page with the connect launch
          // screen.
          Navigation.InsertPageBefore(new ConnectLaunchScreen(connect, ipAddress, false,true), this);
          await Navigation.PopAsync();
        }
        else if (connectionState == 3)
        {
          // State 3 (device found, password rejected) replaces this page with the login page.
          Navigation.InsertPageBefore(new Login(true, ipAddress, true, true, connect), this);
          await Navigation.PopAsync();
        }
      }
      catch (Exception es)
      {
        // Cleared so the back icon or key can be used again after a failure.
        ButtonClicked = false;
        try
        {
          // loadingPopup is still null if creating it threw; any exception from removing it is
          // swallowed.
          await PopupNavigation.Instance.RemovePageAsync(loadingPopup);
        }
        catch
        {
        }
        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, es);
  // The log call above always runs; this popup appears only when App.displayErrorMSG is set.
  if (App.displayErrorMSG == true)
  {
    Console.WriteLine(es.ToString());
    PopupPage popupPage = new PopupPage(true);
    popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
    await PopupNavigation.Instance.PushAsync(popupPage);
  }
}

    }
  }
}
