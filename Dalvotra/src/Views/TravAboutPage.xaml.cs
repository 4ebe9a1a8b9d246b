/*
 * Shows a read-only page of device details for the connected unit, plus a header with a back
 * button and logo. The constructor reads the static strings and the antenna number once, together
 * with the serial held by TravHomePage, and builds title/value label pairs into the XAML-declared
 * layout; the value labels are also kept in instance properties so later code can change their
 * text. While the page is on screen it keeps its own disconnect handler registered with the app's
 * shared device manager, adding it in OnAppearing and removing it in OnDisappearing. On a
 * disconnect, that handler shows a notice, pushes the overview page and rebuilds the menu.
 */
using System;
using System.Threading.Tasks;
using Dalvotra.Utility;
using Dalvotra.ViewModels.Trav;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravAboutPage : ContentPage
    {
        private TravAboutPageViewModel viewModel;
        private bool disconnectDisplayed = false;

        /// <summary>
        /// Public, so code holding the page can read it; if it is set to true before the first tap,
        /// the back button never pops the page.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Assigned in the constructor before either header image is created; both image sources
        /// are built by joining it to a file name.
        /// </summary>
        public string imagePath { get; set; }

        /// <summary>
        /// The static values start at "N/A" and are read only in the constructor. Setting them
        /// after the page is built does not refresh the labels; update the label properties
        /// instead.
        /// </summary>
        public static string ModelNumber { get; set; } = "N/A";
        /// <summary>
        /// Shown under the IDU Mac Address title.
        /// </summary>
        public static string IDUMac { get; set; } = "N/A";
        /// <summary>
        /// Shown under the BT Mac Address title.
        /// </summary>
        public static string BTMac { get; set; } = "N/A";
        public Label ModelValue { get; set; }
        /// <summary>
        /// Holds the value label of the first row shown on the page, filled from
        /// TravHomePage.serialNumber.
        /// </summary>
        public Label SerialValue { get; set; }
        public Label MacAddressValue { get; set; }
        public Label BTMacAddressValue { get; set; }

        /// <summary>
        /// Holds a label with fixed text rather than a value read from a static.
        /// </summary>
        public Label ProviderValue { get; set; }
        /// <summary>
        /// Unlike the other static values this one has no default, so the satellites row is blank
        /// until it is set.
        /// </summary>
        public static string Satellites { get; set; }
        /// <summary>
        /// Holds the label filled from the static Satellites string when the page is built.
        /// </summary>
        public Label SatellitesValue { get; set; }

        /// <summary>
        /// Shown under the IDU Application Software Version title.
        /// </summary>
        public static string IDUVer { get; set; } = "N/A";
        /// <summary>
        /// Shown under the IDU Boot Version title.
        /// </summary>
        public static string IDUBootVer { get; set; } = "N/A";
        /// <summary>
        /// Shown under the ODU Application Software Version title.
        /// </summary>
        public static string ODUVer { get; set; } = "N/A";
        /// <summary>
        /// Shown under the ODU Boot Version title.
        /// </summary>
        public static string BootVer { get; set; } = "N/A";
        public Label IDUVerValue { get; set; }
        public Label IDUBootVerValue { get; set; }
        public Label ODUVerValue { get; set; }
        /// <summary>
        /// Holds a label whose text is a fixed string set in the constructor, not a device value.
        /// </summary>
        public Label WifiVerValue { get; set; }
        public Label BootVerValue { get; set; }
        /// <summary>
        /// Like WifiVerValue, this holds a fixed string set in the constructor.
        /// </summary>
        public Label BSPVerValue { get; set; }
        public Label ModuleValue { get; set; }
        public Label BoardIDValue { get; set; }
        public Label IDUBoardIDValue { get; set; }
        public Label IDUBoardConfigIDValue { get; set; }
        public Label IDUDisplayBoardConfigIDValue { get; set; }
        public Label BoardRevValue { get; set; }

        /// <summary>
        /// BoardID feeds the ODU Board ID row and BoardRev feeds the ODU Board Rev row; the IDU
        /// values feed the rows whose titles start with IDU.
        /// </summary>
        public static string BoardID { get; set; } = "N/A";
        public static string IDUBoardID { get; set; } = "N/A";
        public static string IDUBoardConfigID { get; set; } = "N/A";
        public static string IDUDisplayBoardConfigID { get; set; } = "N/A";
        public static string BoardRev { get; set; } = "N/A";
        /// <summary>
        /// Shown exactly as stored; the page does no date parsing or formatting.
        /// </summary>
        public static string IDUBoardTestDate { get; set; } = "N/A";
        public static string SystemID { get; set; } = "N/A";
        public static string ODUBinaryVersion { get; set; } = "N/A";

        /// <summary>
        /// Its text is picked from the static ANTID number by the if/else chain in the constructor.
        /// </summary>
        public Label ANTIDValue { get; set; }
        /// <summary>
        /// Read once in the constructor and shown as a name: 12, 13, 14, 16 and 17 each have a
        /// name, and any other value, including the default 0, shows "UNKNOWN".
        /// </summary>
        public static int ANTID { get; set; }

        /// <summary>
        /// Holds a label with the fixed text "1", not a value read from the device.
        /// </summary>
        public Label AccessPointValue { get; set; }
        public Label IDUBoardTestDateValue { get; set; }
       


        /// <summary>
        /// Builds the whole page in code: a header grid holding the back button and logo, and a
        /// scrolling list of label pairs, each with a grey title and a bold value. Every value is
        /// read once here, from static fields or fixed text.
        /// </summary>
        public TravAboutPage()
        {
            // grid and layout, used below, are not declared in this code file; they come from the
            // XAML that InitializeComponent loads, so this call must run before any code that
            // touches them.
            InitializeComponent();

            this.viewModel = new TravAboutPageViewModel();

            // Prefix for embedded image resources: "WLogoWhite.png" loads as
            // "Dalvotra.images.WLogoWhite.png". A resource name that does not match shows no
            // image.
            imagePath = "Dalvotra.images.";
            // A plain string converts to a file image source, so this background is loaded as a
            // platform file, not as an embedded resource, and imagePath is not applied to it.
            BackgroundImageSource = "Background960x1440.png";

            //First row holds the header
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

            //3 Columns 0.15, 0.6, 0.25
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            // Star widths are shares of the grid width: on a 400-unit-wide grid the columns come
            // out at 60, 240 and 100 units.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });


            // This colour covers only the header grid; the rows below sit on the page background
            // image.
            grid.BackgroundColor = Color.FromHex("#6D6E71");

            //Add logo to cell 2/0
            var image = new Image
            {
                Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 5, 5),
                Opacity = 1,
            };

            //Add back button
            var fix = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
            };

            // The back button is placed in the narrow first column, aligned to its top-left
            // corner.
            var backButton = new ImageButton
            {
                Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 5, 5, 5),
                Opacity = 1,
                BackgroundColor = Color.Transparent
            };
            // The handler is an async lambda, so the tap event returns at once while PopAsync
            // finishes later.
            backButton.Clicked += async (sender, e) => {

                // The flag is set before the await, so repeated taps while the pop is running
                // cannot pop a second page off the stack. It is never reset, so a later tap on
                // this instance does nothing.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    await Navigation.PopAsync();
                }
            };

            //Add widgets
            grid.Children.Add(image, 2, 0);
            // Grid.Children.Add takes the column before the row, so the logo goes to the
            // right-hand column 2 and the back button to column 0, both in the header row 0.
            grid.Children.Add(backButton, 0, 0);

            //Labels for about Data view
            var ModelLabel = new Label
            {
                Text = "  Model #",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Each row is built as this pair. The title label has a grey background that fills the
            // width and uses leading spaces in its text in place of a margin. The value label is
            // bold and indented 10 units by its left margin, and only it is kept in a property.
            var m = new Label
            {
                Text = ModelNumber,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            ModelValue = m;

            // The serial row is the first pair placed in the layout further down.
            var SerialLabel = new Label
            {
                Text = "  Serial #",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The serial comes from TravHomePage's static field when this page is built, not from
            // this class.
            var s = new Label
            {
                Text = TravHomePage.serialNumber,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            SerialValue = s;

            var MACLabel = new Label
            {
                Text = " IDU Mac Address",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Reads IDUMac at construction time; a later change to IDUMac leaves this text as it
            // was.
            var mac = new Label
            {
                Text = IDUMac,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            MacAddressValue = mac;

            var BTMACLabel = new Label
            {
                Text = " BT Mac Address",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Reads BTMac once, in the same way as the IDU MAC row.
            var bmac = new Label
            {
                Text = BTMac,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            BTMacAddressValue = bmac;

            var providerLabel = new Label
            {
                Text = "  Satellite Provider",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Fixed text. This label is kept in ProviderValue but is not added to the layout.
            var provider = new Label
            {
                Text = "Dish",
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            ProviderValue = provider;

            var satellitesLabel = new Label
            {
                Text = "  Satellites",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };
            // Satellites has no default, so this Text is null unless Satellites was set before the
            // page was built.
            var satellites = new Label
            {
                Text = Satellites,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            SatellitesValue = satellites;

            var softwareLabel = new Label
            {
                Text = "  IDU Application Software Version",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Filled from IDUVer, which is read once.
            var software = new Label
            {
                Text = IDUVer,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            IDUVerValue = software;

            var IDUBootLabel = new Label
            {
                Text = " IDU Boot Version",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Filled from IDUBootVer.
            var IDUBootVersion = new Label
            {
                Text = IDUBootVer,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            IDUBootVerValue = IDUBootVersion;

            var PNLabel = new Label
            {
                Text = "  ODU Application Software Version",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Filled from ODUVer.
            var aboutPN = new Label
            {
                Text = ODUVer,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            ODUVerValue = aboutPN;

            //Check for Update button
            var updateButton = new Button
            {
                Text = "Check for update",
                BackgroundColor = Color.FromHex("#008bce"),
                TextColor = Color.White,
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            var WifiVerLabel = new Label
            {
                Text = "  Wifi Firmware Version",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // A literal string, not a value read from the device.
            var WifiVersion = new Label
            {
                Text = "19.05.04",
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            WifiVerValue = WifiVersion;

            var bootVersionLabel = new Label
            {
                Text = " ODU Boot Version",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Filled from BootVer, which appears under the ODU Boot Version title.
            var bootVersion = new Label
            {
                Text = BootVer,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            BootVerValue = bootVersion;

            var WifiBSPLabel = new Label
            {
                Text = "  Wifi BSP Version",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Holds the same literal text as the Wi-Fi firmware label.
            var WifiBSPVersion = new Label
            {
                Text = "19.05.04",
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            BSPVerValue = WifiBSPVersion;

            var ModuleModeLabel = new Label
            {
                Text = "  Module Mode",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Fixed text that does not depend on the device.
            var ModuleMode = new Label
            {
                Text = "Mobile App",
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            ModuleValue = ModuleMode;

            var ODUBoardIDLabel = new Label
            {
                Text = " ODU Board ID",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Filled from the static BoardID, shown under the ODU Board ID title.
            var ODUBoardID = new Label
            {
                Text = BoardID,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            BoardIDValue = ODUBoardID;

            var IDUBoardIDLabel = new Label
            {
                Text = " IDU Board ID",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Filled from IDUBoardID.
            var IDUBoard = new Label
            {
                Text = IDUBoardID,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            IDUBoardIDValue = IDUBoard;

            var IDUBoardConfigIDLabel = new Label
            {
                Text = " IDU Board Config ID",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Filled from IDUBoardConfigID.
            var BoardConfigID = new Label
            {
                Text = IDUBoardConfigID,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            IDUBoardConfigIDValue = BoardConfigID;

            var IDUDisplayBoardConfigIDLabel = new Label
            {
                Text = " IDU Display Board Config ID",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Filled from IDUDisplayBoardConfigID.
            var DisplayBoardConfigID = new Label
            {
                Text = IDUDisplayBoardConfigID,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            IDUDisplayBoardConfigIDValue = DisplayBoardConfigID;

            var IDUBoardTestDateLabel = new Label
            {
                Text = " IDU Board Test Date",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Filled from IDUBoardTestDate, a string shown as is.
            var BoardTestDate = new Label
            {
                Text = IDUBoardTestDate,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            IDUBoardTestDateValue = BoardTestDate;

            var ODUBoardRevLabel = new Label
            {
                Text = " ODU Board Rev",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Filled from BoardRev, shown under the ODU Board Rev title.
            var ODUBoardRev = new Label
            {
                Text = BoardRev,
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            BoardRevValue = ODUBoardRev;

            var AntennaIDLabel = new Label
            {
                Text = "  Antenna ID",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // This local is named ANTID like the static int, so the checks below have to say
            // TravAboutPage.ANTID to reach the number and not this label.
            var ANTID = new Label
            {
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The label is stored first so the chain below can set its text through the property.
            // The chain itself runs only once, here.
            ANTIDValue = ANTID;

            // Equals(12) on an int compares values here, just as == would.
            if (TravAboutPage.ANTID.Equals(12))
            {
                // Each branch tests one of five known numbers. For example, ANTID 16 fails the
                // first three tests and matches the fourth, while 15 matches none and falls
                // through to UNKNOWN.
                ANTIDValue.Text = "DISH WESTERN ARC";
            }
            else if (TravAboutPage.ANTID.Equals(13))
            {
                ANTIDValue.Text = "SHAW";
            }
            else if (TravAboutPage.ANTID.Equals(14))
            {
                ANTIDValue.Text = "DIRECTV";
            }
            else if (TravAboutPage.ANTID.Equals(16))
            {
                ANTIDValue.Text = "DISH EASTERN ARC";
            }
            else if (TravAboutPage.ANTID.Equals(17))
            {
                ANTIDValue.Text = "BELL";
            }
            else
            {
                // Catches every value outside the five listed, including the default 0 when
                // nothing has set ANTID.
                ANTIDValue.Text = "UNKNOWN";
            }

            var accessPointLabel = new Label
            {
                Text = "  Access Point Channel",
                BackgroundColor = Color.FromHex("#D7D7D7"),
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand

            };
            // Fixed text. It is kept in AccessPointValue but is not added to the layout.
            var accessPoint = new Label
            {
                Text = "1",
                TextColor = Color.FromHex("#565656"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };            
            AccessPointValue = accessPoint;

            // Only the rows added here are shown, in this order. The model, provider, Wi-Fi, BSP,
            // module mode, access point and update button controls are built and some are kept in
            // properties, but they are never added to the layout.
            layout.Children.Add(SerialLabel);
            // Each title is added just before its value, so they stack as pairs. The order here is
            // the display order and differs from the build order: for example, the ODU software
            // version comes before the IDU boot version, and the IDU test date comes before the
            // board IDs.
            layout.Children.Add(SerialValue);
            layout.Children.Add(MACLabel);
            layout.Children.Add(MacAddressValue);
            layout.Children.Add(BTMACLabel);
            layout.Children.Add(BTMacAddressValue);
            layout.Children.Add(satellitesLabel);
            layout.Children.Add(SatellitesValue);
            layout.Children.Add(softwareLabel);
            layout.Children.Add(IDUVerValue);
            layout.Children.Add(PNLabel);
            layout.Children.Add(ODUVerValue);
            layout.Children.Add(IDUBootLabel);
            layout.Children.Add(IDUBootVerValue);
            layout.Children.Add(bootVersionLabel);
            layout.Children.Add(BootVerValue);
            layout.Children.Add(IDUBoardTestDateLabel);
            layout.Children.Add(IDUBoardTestDateValue);
            layout.Children.Add(ODUBoardIDLabel);
            layout.Children.Add(BoardIDValue);
            layout.Children.Add(IDUBoardIDLabel);
            layout.Children.Add(IDUBoardIDValue);
            layout.Children.Add(IDUBoardConfigIDLabel);
            layout.Children.Add(IDUBoardConfigIDValue);
            layout.Children.Add(IDUDisplayBoardConfigIDLabel);
            layout.Children.Add(IDUDisplayBoardConfigIDValue);
            layout.Children.Add(ODUBoardRevLabel);
            layout.Children.Add(BoardRevValue);
            layout.Children.Add(AntennaIDLabel);
            // The antenna row is the last one on the page.
            layout.Children.Add(ANTIDValue);

        }
        /// <summary>
        /// Clears any earlier disconnect handler before registering this page's own, so one
        /// disconnect does not run two handlers when pages are stacked or the page reappears.
        /// </summary>
        protected override void OnAppearing()
        {
            // The base call runs first, and only then is the handler reset.
            base.OnAppearing();

            IgnoreDisconnects();
            // The registered delegate is bound to this instance, so a disconnect navigates from
            // this page's own Navigation stack.
            ObserveDisconnects();
        }

        /// <summary>
        /// Removes the handler when the page leaves the screen, so a disconnect seen while another
        /// page is on top is not handled here too.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // RemoveDisconnect takes no argument, so it clears whatever handler the device manager
            // holds, not one tied to this page.
            IgnoreDisconnects();
        }

        /// <summary>
        /// Public, so code outside the page lifecycle can also stop this page from reacting to
        /// disconnects.
        /// </summary>
        public void IgnoreDisconnects()
        {
            App.deviceManager.RemoveDisconnect();
        }

        /// <summary>
        /// Handler passed to the device manager for a disconnect. It can be called off the UI
        /// thread, so all popup and navigation work is posted to the main thread. It returns true
        /// at once, before the popup and navigation run.
        /// </summary>
        public bool DisconnectedFromDevice()
        {
            // Order matters: show the notice, hold it for two seconds, clear the
            // startup-navigation flag, push the overview page, rebuild the menu for the same
            // connection, and only then close all popups, so the notice covers the page change.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Writes to the console only and has no effect on the UI.
                System.Console.WriteLine("WGStandardPage: Show Popup WGStandardPage");
                // The popup is created with the message that is shown to the user.
                Rg.Plugins.Popup.Pages.PopupPage deviceResetPage = new CustomViews.PopupPageViews.GenericTaskInProgressPopup("Device Disconnected");
                // Awaiting the push means the two-second wait below starts only once the popup is
                // up.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(deviceResetPage);
                // The wait is awaited rather than blocking, so the main thread keeps drawing the
                // popup during it.
                await System.Threading.Tasks.Task.Delay(System.TimeSpan.FromSeconds(2.0));
                // Cleared before the push so the overview page does not send the user on to the
                // startup screen.
                BluetoothRegistration.CanNavigateToStartUp = false;
                // The overview page is built from the connection information that GridPage keeps
                // in a static field, so this handler depends on that being set for the current
                // connection.
                await this.Navigation.PushAsync(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false));
                // The menu is replaced with one built from the same connection information and IP
                // as the pushed page, so the two stay in step.
                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);
                // Popup dismissal errors are swallowed so a failed close cannot throw inside the
                // main-thread callback after navigation has already happened.
                try
                {
                    // The argument true asks for the popups to close with animation.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
                }
                catch
                {
                }
            });

            // The value is returned before any of the posted work above has run, so it says
            // nothing about whether that work succeeded.
            return true;
        }

        /// <summary>
        /// Registers DisconnectedFromDevice with the shared device manager. OnAppearing calls
        /// IgnoreDisconnects first, so only one handler is set at a time.
        /// </summary>
        public void ObserveDisconnects()
        {
            // The method is wrapped in a Func<bool> delegate, which holds a reference to this
            // page, so the device manager keeps the page reachable until IgnoreDisconnects clears
            // the handler.
            App.deviceManager.SetupForDisconnect(new System.Func<bool>(this.DisconnectedFromDevice));
        }
    }
}
