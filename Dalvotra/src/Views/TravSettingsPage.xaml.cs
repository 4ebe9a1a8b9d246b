/*
 * Builds a settings screen entirely in code, with a header bar and a list of rows. The rows show
 * the antenna type, the current search mode and its satellites, and the connected WiFi network,
 * plus buttons that open popups or push further pages. Displayed values are read once in the
 * constructor from antennaProvider and from static state on TravHomePage. The labels showing them
 * are kept in public properties, and several popups are constructed with this page. All tap
 * handlers share the ButtonClicked flag, which drops taps while a navigation call is in flight and
 * for about a second after. While the page is visible, DisconnectedFromDevice is registered with
 * App.deviceManager; on a disconnect it shows a notice and navigates to a GridPage built from the
 * current connection information.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Dalvotra.Utility;
using Dalvotra.CustomViews;
using Dalvotra.ViewModels.Trav;
using Dalvotra.CustomViews.PopupPageViews;
using Rollbar;
using Rg.Plugins.Popup.Services;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravSettingsPage : ContentPage
    {
        //Declarations
        public TravSettingsPageViewModel viewModel;
        /// <summary>
        /// Static, so it is shared by every instance and read only when a page is constructed; a
        /// later change to it shows up on the next page built, not on this one's label. Its
        /// starting value "N/A" is shown verbatim as the antenna type.
        /// </summary>
        public static string antennaProvider = "N/A";

        //Properties
        public string imagePath { get; set; }

        /// <summary>
        /// Tap guard shared by every handler on the page. A handler does its work only while this
        /// is false and sets it true before navigating; a one-shot timer clears it about one second
        /// after the navigation call returns.
        /// </summary>
        public bool ButtonClicked { get; set; } = false;
        /// <summary>
        /// This and the three label properties below point at value labels placed in the layout.
        /// Because they are public and several popups receive this page, code holding the page can
        /// change the text in place without rebuilding the layout.
        /// </summary>
        public Label ModeLabel { get; set; }
        /// <summary>
        /// Points at the label that shows antennaProvider; TravChangeAntennaPopup is constructed
        /// with this page.
        /// </summary>
        public Label antennaTypeLabel { get; set; }
        /// <summary>
        /// Second line under the search mode, listing the satellite numbers chosen by the
        /// constructor's match on Primary, AltOne and AltTwo.
        /// </summary>
        public Label SatelliteValuesLabel { get; set; }
        /// <summary>
        /// Shows TravHomePage.connectedWifiSSID, or "Not Connected" when that value is "N/A"; it is
        /// set once in the constructor and not refreshed by this page.
        /// </summary>
        public Label NetworkNameValueLabel { get; set; }

        /// <summary>
        /// Builds the whole page in one pass: the header goes into grid, the content goes into
        /// layout, and tap handlers are wired as each control is created. Every displayed value is
        /// a snapshot taken here.
        /// </summary>
        public TravSettingsPage()
        {

            // Every step sits inside this try. An exception at any point stops the remaining
            // layout and handler wiring, and the empty catch lets construction finish with
            // whatever had already been added.
            try
            {
                // Must run before anything else here, because grid and layout come from the page's
                // XAML and are set up by this call.
                InitializeComponent();
                viewModel = new TravSettingsPageViewModel();
                // Prefix for embedded resource names: each image below is loaded with
                // ImageSource.FromResource(imagePath + file name), so "Edit.png" resolves to
                // "Dalvotra.images.Edit.png".
                imagePath = "Dalvotra.images.";

                this.BackgroundImageSource = "Background960x1440.png";

                // Header bar: one fixed 45-unit row split into star columns of 0.15, 0.6 and 0.25.
                // The back button goes in column 0 and the logo in column 2, so the middle column
                // stays empty.
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(45) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });
                grid.BackgroundColor = Color.FromHex("#6D6E71");

                // Base font size scaled to the screen: ScreenWidth divided by PixelDensity, times
                // 0.125, divided by 3, times 0.8. With ScreenWidth 1080 and PixelDensity 3 that is
                // 360 × 0.125 = 45, then /3 = 15, then ×0.8 = 12. Headings use smaller + 2 (14),
                // and the advanced-settings caption uses smaller × 0.85 (10.2).
                double smaller = (((App.ScreenWidth / App.PixelDensity) * 0.125 / 3) * 0.8);               

                ButtonClicked = false;

                // A plain Image with no tap handler or gesture attached here, placed in header
                // column 2; it is display only.
                Image homeButton = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1
                };

                // This transparent, shadowless frame shares header cell (0, 0) with the back
                // button and is added first, so the button draws on top of it.
                Frame backButtonFrame = new Frame();
                backButtonFrame.BackgroundColor = Color.Transparent;
                backButtonFrame.HasShadow = false;

                ImageButton backButton = new ImageButton
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1,
                    BackgroundColor = Color.Transparent
                };

                // Pops this page. The guard is set and not cleared in this handler, so repeated
                // taps during the pop are ignored and only one PopAsync is issued.
                backButton.Clicked += async (sender, e) =>
                {
                    if (ButtonClicked == false)
                    {
                        ButtonClicked = true;
                        await Navigation.PopAsync();
                    }
                };

                Label settingsLabel = new Label
                {
                    Text = "Settings",
                    TextColor = Color.White,
                    FontSize = App.fontSize + 5,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(25, 0, 0, 0)
                };

                Image menuButton = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "MenuButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 20
                };

                // Children.Add takes the column first, then the row; every placement below follows
                // that order, so (2, 0) is the right-hand header cell.
                grid.Children.Add(homeButton, 2, 0);
                grid.Children.Add(backButtonFrame, 0, 0);
                grid.Children.Add(backButton, 0, 0);

                // Page title, placed in layout row 1 (40 units high) and spanning all six columns.
                Label title = new Label
                {
                    Text = "Installation",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = App.fontSize + 5,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.FromHex("#565656")
                };

                // Settings image in row 2 (60 units high), also spanning all six columns, so its
                // height is bounded by that row.
                Image settings = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "Settings.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };

                // Blue strip with no children. It is placed in row 4, which is only 5 units high,
                // across columns 1 to 4, so it draws as a thin bar under the image.
                Grid titleRow = new Grid
                {
                    BackgroundColor = DalvotraColors.DalvotraBlue()
                };

                titleRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Each section follows the same pattern: a blue heading at smaller + 2 in column 1
                // spanning three columns, an action control in column 4 on the same row, and grey
                // value text at smaller in column 2 on the next row spanning two columns.
                Label antennaTypeHeading = new Label
                {
                    Text = "Antenna Type",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    FontSize = smaller + 2,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                // Takes the static antennaProvider at construction; the label changes afterwards
                // only if something sets antennaTypeLabel.Text.
                Label antennaTypeText = new Label
                {
                    Text = antennaProvider,
                    TextColor = Color.FromHex("#565656"),
                    FontSize = smaller,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                antennaTypeLabel = antennaTypeText;

                Label searchModeHeading = new Label
                {
                    Text = "Search Mode",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    FontSize = smaller + 2,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                // Created without Text; the satellite match below fills it, and it stays blank if
                // no branch matches.
                Label searchModeText = new Label
                {
                    TextColor = Color.FromHex("#565656"),
                    FontSize = smaller,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                ModeLabel = searchModeText;

                Label satelliteValuesText = new Label
                {
                    TextColor = Color.FromHex("#565656"),
                    FontSize = smaller,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                SatelliteValuesLabel = satelliteValuesText;

                // Branches are tested in order, with every multi-satellite combination ahead of
                // the single-satellite ones. So Primary 61 with AltOne 72 shows the
                // multi-satellite text, while Primary 61 with any other AltOne falls through to
                // the manual 61 branch. Primary 119 with AltOne 110 but AltTwo not 129 ends as
                // manual 119. The three-value combinations also check AltTwo; the two-value ones
                // ignore it. A Primary outside the listed values leaves both labels blank.
                if (TravHomePage.satelliteConfig.Primary.Equals(119) && TravHomePage.satelliteConfig.AltOne.Equals(110) && TravHomePage.satelliteConfig.AltTwo.Equals(129))
                {
                    ModeLabel.Text = "Multi-Satellite Search";
                    // The leading space is part of the displayed text and appears in every
                    // branch's satellite string.
                    SatelliteValuesLabel.Text = " Dish 110, 119, 129";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(111) && TravHomePage.satelliteConfig.AltOne.Equals(107))
                {
                    ModeLabel.Text = "Multi-Satellite Search";
                    SatelliteValuesLabel.Text = " Shaw 107, 111";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(101) && TravHomePage.satelliteConfig.AltOne.Equals(99) && TravHomePage.satelliteConfig.AltTwo.Equals(103))
                {
                    ModeLabel.Text = "Multi-Satellite Search";
                    SatelliteValuesLabel.Text = " DirecTV 99, 101, 103";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(61) && TravHomePage.satelliteConfig.AltOne.Equals(72))
                {
                    ModeLabel.Text = "Multi-Satellite Search";
                    SatelliteValuesLabel.Text = " Dish 61, 72";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(91) && TravHomePage.satelliteConfig.AltOne.Equals(82))
                {
                    ModeLabel.Text = "Multi-Satellite Search";
                    SatelliteValuesLabel.Text = " Bell 82, 91";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(61) || TravHomePage.satelliteConfig.Primary.Equals(6150))
                {
                    // This is the only branch that accepts two Primary values: both 61 and 6150
                    // produce the same manual text.
                    ModeLabel.Text = "Manual Satellite Search";
                    SatelliteValuesLabel.Text = " Dish 61";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(72))
                {
                    ModeLabel.Text = "Manual Satellite Search";
                    SatelliteValuesLabel.Text = " Dish 72";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(77))
                {
                    ModeLabel.Text = "Manual Satellite Search";
                    SatelliteValuesLabel.Text = " Dish 77";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(82))
                {
                    ModeLabel.Text = "Manual Satellite Search";
                    SatelliteValuesLabel.Text = " Bell 82";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(91))
                {
                    ModeLabel.Text = "Manual Satellite Search";
                    SatelliteValuesLabel.Text = " Bell 91";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(101))
                {
                    ModeLabel.Text = "Manual Satellite Search";
                    SatelliteValuesLabel.Text = " DirecTV 101";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(110))
                {
                    ModeLabel.Text = "Manual Satellite Search";
                    SatelliteValuesLabel.Text = " Dish 110";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(119))
                {
                    ModeLabel.Text = "Manual Satellite Search";
                    SatelliteValuesLabel.Text = " Dish 119";
                }
                else if (TravHomePage.satelliteConfig.Primary.Equals(129))
                {
                    ModeLabel.Text = "Manual Satellite Search";
                    SatelliteValuesLabel.Text = " Dish 129";
                }

                // Search-mode edit button, placed in column 4 of row 10 beside the "Search Mode"
                // heading.
                ImageButton e0 = new ImageButton
                {
                    Source = ImageSource.FromResource(imagePath + "Edit.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent
                };

                // Does its work only when the shared guard is clear. The popup push is awaited,
                // then a one-shot timer clears the guard a second later; returning false from the
                // callback stops the timer after one run. Taps during the push and that second are
                // dropped on this and every other guarded control.
                e0.Clicked += async (sender, e) => {
                    try
                    {
                        if (ButtonClicked == false)
                        {
                            ButtonClicked = true;
                            // Passes this page, so the popup can reach the public ModeLabel and
                            // SatelliteValuesLabel.
                            await PopupNavigation.Instance.PushAsync(new TravSearchModePopup(this), true);
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        // On failure the exception goes to Rollbar first. The on-screen message
                        // appears only when App.displayErrorMSG is true, and the guard is still
                        // cleared after one second so the controls respond again.
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, error);
                        if (App.displayErrorMSG == true)
                        {
                            Console.WriteLine(error.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                ImageButton e1Edit = new ImageButton
                {
                    Source = ImageSource.FromResource(imagePath + "Edit.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent
                };

                // Same guard, timer and error handling as the search-mode button, but it opens
                // TravChangeAntennaPopup with this page; placed in column 4 of row 7 beside the
                // antenna type heading.
                e1Edit.Clicked += async (sender, e) => {
                    try
                    {
                        if (ButtonClicked == false)
                        {
                            ButtonClicked = true;
                            await PopupNavigation.Instance.PushAsync(new TravChangeAntennaPopup(this), true);
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, error);
                        if (App.displayErrorMSG == true)
                        {
                            Console.WriteLine(error.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                Label ssid = new Label
                {
                    Text = "WiFi Network",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    FontSize = smaller + 2,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                Label ssidvalue = new Label
                {
                    TextColor = Color.FromHex("#565656"),
                    FontSize = smaller,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                NetworkNameValueLabel = ssidvalue;

                // The sentinel "N/A" is shown as "Not Connected"; any other value is shown as it
                // is.
                if (TravHomePage.connectedWifiSSID.Equals("N/A"))
                {
                    NetworkNameValueLabel.Text = "Not Connected";
                }
                else
                {
                    NetworkNameValueLabel.Text = TravHomePage.connectedWifiSSID;
                }

                Button ss0Button = new Button
                {
                    Text = "Scan",
                    FontSize = App.fontSize - 2,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                // Pushes TravWifiSetupPage with false as its argument. The push is awaited, so the
                // reset timer starts only after the navigation call completes. Placed in column 4
                // of row 20.
                ss0Button.Clicked += async (sender, e) => {
                    try
                    {
                        if (ButtonClicked == false)
                        {
                            ButtonClicked = true;
                            await Navigation.PushAsync(new TravWifiSetupPage(false));
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, error);
                        if (App.displayErrorMSG == true)
                        {
                            Console.WriteLine(error.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                Label clRaise = new Label
                {
                    Text = "Install Antenna",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    FontSize = smaller + 2,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                Label clRaiseText = new Label
                {
                    Text = "Raise Antenna",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = smaller,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                Button raiseButton = new Button
                {
                    Text = "Raise",
                    FontSize = App.fontSize - 2,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                // Opens TravInstallAntennaPopup with this page, under the shared guard; the button
                // sits in column 4 of row 14.
                raiseButton.Clicked += async (sender, e) => {
                    try
                    {
                        if (ButtonClicked == false)
                        {
                            ButtonClicked = true;
                            await PopupNavigation.Instance.PushAsync(new TravInstallAntennaPopup(this), true);
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, error);
                        if (App.displayErrorMSG == true)
                        {
                            Console.WriteLine(error.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                Label elevationcal = new Label
                {
                    Text = "Calibrate Elevation",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    FontSize = smaller + 2,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                Button elcal = new Button
                {
                    Text = "Go",
                    FontSize = App.fontSize - 2,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                // Opens TravElCalPopup, the only popup here that is not given this page. It sits
                // in column 4 of row 23, and this section has no value text on the row beneath.
                elcal.Clicked += async (sender, e) => {
                    try
                    {
                        if (ButtonClicked == false)
                        {
                            ButtonClicked = true;
                            await PopupNavigation.Instance.PushAsync(new TravElCalPopup(), true);
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, error);
                        if (App.displayErrorMSG == true)
                        {
                            Console.WriteLine(error.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                Label adjust = new Label
                {
                    Text = "Adjust Antenna",
                    TextColor = DalvotraColors.DalvotraBlue(),
                    FontSize = smaller + 2,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                Label adjustText = new Label
                {
                    Text = "Move Antenna",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = smaller,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                Button adjustButton = new Button
                {
                    Text = "Adjust",
                    FontSize = App.fontSize - 2,
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                // Pushes TravAdjustPage onto the navigation stack rather than opening a popup; the
                // button sits in column 4 of row 17.
                adjustButton.Clicked += async (sender, e) => {
                    try
                    {
                        if (ButtonClicked == false)
                        {
                            ButtonClicked = true;
                            await Navigation.PushAsync(new TravAdjustPage());
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, error);
                        if (App.displayErrorMSG == true)
                        {
                            Console.WriteLine(error.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                ImageButton fileCopyButton = new ImageButton
                {
                    Source = ImageSource.FromResource(imagePath + "AdvancedSettings.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };

                Label fcLabel = new Label
                {
                    Text = "Advanced Settings",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = smaller * .85,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                fileCopyButton.Clicked += async (sender, e) => {
                    try
                    {
                        if (ButtonClicked == false)
                        {
                            ButtonClicked = true;
                            await Navigation.PushAsync(new TravAdvSettingsPage());
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception error)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, error);
                        if (App.displayErrorMSG == true)
                        {
                            Console.WriteLine(error.ToString());
                            PopupPage popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popup, true);
                        }
                    }
                };

                // Six star columns of 0.1, 0.1, 0.1, 0.4, 0.2 and 0.1, summing to 1.0, so each
                // column takes that fraction of the width. Headings spanning columns 1 to 3 get
                // 0.6, value text spanning 2 to 3 gets 0.5, and controls in column 4 get 0.2, with
                // columns 0 and 5 left as side margins.
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });

                // Rows 0 to 6: a 5-unit spacer, the 40-unit title row, the 60-unit image row,
                // three 5-unit rows (the middle one, row 4, holds the blue strip), and a 10-unit
                // gap.
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

                // From here, children are placed in rows whose definitions are added just after
                // them. Grid layout runs later, and by then each block's rows exist (7 to 9, 10 to
                // 13, 14 to 16, 17 to 19, 20 to 22, 23 to 25), so a new section needs its row
                // definitions added before the constructor ends.
                layout.Children.Add(title, 0, 1);
                layout.Children.Add(settings, 0, 2);
                layout.Children.Add(titleRow, 1, 4);

                Grid.SetColumnSpan(title, 6);
                Grid.SetColumnSpan(settings, 6);
                Grid.SetColumnSpan(titleRow, 4);

                // Antenna type block: the heading and edit button share row 7 and the value sits
                // on row 8, both 30 units high (defined just below), with row 9 as a 10-unit gap.
                layout.Children.Add(antennaTypeHeading, 1, 7);
                layout.Children.Add(e1Edit, 4, 7);
                layout.Children.Add(antennaTypeText, 2, 8);

                Grid.SetColumnSpan(antennaTypeHeading, 3);
                Grid.SetColumnSpan(antennaTypeText, 2);                

                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

                // Search-mode block: three 30-unit rows (row 10 for the heading and edit button,
                // row 11 for the mode text, row 12 for the satellite list) and a 10-unit gap at
                // row 13.
                layout.Children.Add(searchModeHeading, 1, 10);
                layout.Children.Add(e0, 4, 10);
                layout.Children.Add(searchModeText, 2, 11);
                layout.Children.Add(satelliteValuesText, 2, 12);

                Grid.SetColumnSpan(searchModeHeading, 3);
                Grid.SetColumnSpan(searchModeText, 2);
                Grid.SetColumnSpan(satelliteValuesText, 2);

                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

                // Install block: heading and Raise button on row 14, text on row 15, gap at row
                // 16.
                layout.Children.Add(clRaise, 1, 14);
                layout.Children.Add(raiseButton, 4, 14);
                layout.Children.Add(clRaiseText, 2, 15);

                Grid.SetColumnSpan(clRaise, 3);
                Grid.SetColumnSpan(clRaiseText, 2);

                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

                // Adjust block: heading and button on row 17, text on row 18, gap at row 19; it is
                // shown above the WiFi section even though it is created after it.
                layout.Children.Add(adjust, 1, 17);
                layout.Children.Add(adjustButton, 4, 17);
                layout.Children.Add(adjustText, 2, 18);

                Grid.SetColumnSpan(adjust, 3);
                Grid.SetColumnSpan(adjustText, 2);

                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

                // WiFi block: the Scan button sits beside the heading on row 20, the network name
                // is on row 21, and row 22 is the gap.
                layout.Children.Add(ss0Button, 4, 20);
                layout.Children.Add(ssid, 1, 20);
                layout.Children.Add(ssidvalue, 2, 21);

                Grid.SetColumnSpan(ssid, 3);
                Grid.SetColumnSpan(ssidvalue, 2);

                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

                // Elevation block uses only row 23; rows 24 (30 units) and 25 (60 units) added
                // after it stay empty and leave space at the bottom of the list.
                layout.Children.Add(elcal, 4, 23);
                layout.Children.Add(elevationcal, 1, 23);

                Grid.SetColumnSpan(elevationcal, 3);

                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// On each appearance, RemoveDisconnect is called before SetupForDisconnect, so this page
        /// always registers its callback right after clearing the registration.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            IgnoreDisconnects();
            ObserveDisconnects();
        }

        /// <summary>
        /// Removes the registration when the page disappears; OnAppearing registers it again when
        /// the page comes back.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IgnoreDisconnects();
        }

        /// <summary>
        /// Thin public wrapper over App.deviceManager.RemoveDisconnect, shared by OnAppearing and
        /// OnDisappearing.
        /// </summary>
        public void IgnoreDisconnects()
        {
            App.deviceManager.RemoveDisconnect();
        }

        /// <summary>
        /// Callback handed to SetupForDisconnect. It queues the UI work on the main thread and
        /// returns true straight away, before any of that work runs, so the return value does not
        /// depend on whether the navigation succeeds.
        /// </summary>
        public bool DisconnectedFromDevice()
        {
            Device.BeginInvokeOnMainThread(async () => {
                Console.WriteLine("WGStandardPage: Show Popup WGStandardPage");
                // The notice stays up for a fixed two seconds before navigation starts.
                GenericTaskInProgressPopup popup = new GenericTaskInProgressPopup("Device Disconnected");
                await PopupNavigation.Instance.PushAsync(popup, true);
                await Task.Delay(TimeSpan.FromSeconds(2));
                BluetoothRegistration.CanNavigateToStartUp = false;
                // Pushes a new GridPage built from GridPage.currentConnectInformation and its IP,
                // then replaces the master menu using the same two values, so both reflect the
                // connection stored there.
                await Navigation.PushAsync(new GridPage(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP, false));
                App.MasterDetailPage.Master = new Menu(GridPage.currentConnectInformation, GridPage.currentConnectInformation.IP);
                try
                {
                    // Closes the notice and any other popups after navigation; the empty catch
                    // keeps a failure here from escaping the queued action.
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
                catch { }
            });


            return true;
        }

        /// <summary>
        /// Passes DisconnectedFromDevice as a delegate bound to this instance, so the callback
        /// navigates with this page's Navigation.
        /// </summary>
        public void ObserveDisconnects()
        {
            App.deviceManager.SetupForDisconnect(DisconnectedFromDevice);
        }
    }
}
