/*
 * Builds a data-usage calculator page in code: a fixed header with a back button, then eight
 * categories that each pair a numeric Entry with a range slider, followed by a total label, a
 * read-only progress bar and a reset button. Moving a slider writes its value into the matching
 * Entry, stores it in a double field and calls calcData. calcData multiplies each stored input by
 * a fixed kilobyte cost, sums them and labels the total in KB, MB, GB or TB. Typing into an Entry
 * parses the text, clamps it to that slider's range and moves the slider. The reset handler zeroes
 * sliders, fields, stored inputs and the total together, and leaving the page goes through one
 * guard flag that also restores the master-detail swipe the constructor turned off.
 */
using Rollbar;
using Syncfusion.SfRangeSlider.XForms;
using System;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataCalculator : ContentPage
    {
        /// <summary>
        /// Set by the code that opens this page. Nothing in this page reads it.
        /// </summary>
        public ConnectInformation connectInfoProp { get; set; }
        /// <summary>
        /// One-shot guard shared by the back image, its frame and the hardware back button. Once it
        /// is set, further taps do nothing, so a double tap cannot pop two pages. It is never
        /// cleared, because the page is expected to leave the stack.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Builds the whole page in one pass: the header, then each category's label, slider, icon
        /// and Entry, then the total, the bar and the reset button, then grid placement, and only
        /// then the event handlers. Because the handlers are attached last, the starting Text and
        /// Value assignments above them run before any handler exists, so building the page never
        /// calls calcData.
        /// </summary>
        public DataCalculator()
        {
            // Any failure while building the page is logged to Rollbar at Info level. A popup is
            // shown only when App.displayErrorMSG is on, so the page may stay partly built.
            try
            {
                // Must come first, because it sets up grid and grid2, which every later step adds
                // rows, columns and children to.
                InitializeComponent();
                // The background is given as a file name string, while every other image on the
                // page loads as an embedded resource by its full resource name.
                this.BackgroundImage = "Background960x1440.png";
                // The header row is fixed at 45 units. Its three star columns split the width
                // 15/60/25 for the back button, the title and the logo.
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(45)
                });
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(0.15, GridUnitType.Star)
                });
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(0.6, GridUnitType.Star)
                });
                grid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(0.25, GridUnitType.Star)
                });
                // The colour is set on the header grid itself, so it fills all three columns of
                // the 45-unit row, not only the cells that hold views.
                grid.BackgroundColor = Color.FromHex("#6D6E71");

                // Disables the master-detail swipe while this page is open. NavigateToLaunchScreen
                // restores it, and that is the only place that does.
                App.MasterDetailPage.IsGestureEnabled = false;
                // Sits in column 2 and is aligned to the top right, with a 5-unit margin on every
                // side except the left.
                Image wlogo = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1,
                };
                // A transparent frame behind the back image that carries the same tap handler,
                // widening the area that responds to a tap.
                Frame backButtonBorder = new Frame()
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };
                // Aligned to the top left of column 0. It is added after the frame in the same
                // cell, so it is drawn above it.
                Image back = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1,
                };
                // FontSize uses App.fontSize as the base that the body text offsets from: +5 for
                // the big title, -3 for the subtitle and -4 for the category labels and fields.
                Label title = new Label
                {
                    
                    Text = "Data Calculator",
                    TextColor = Color.White,
                    FontSize = App.fontSize,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(25, 0, 0, 0),
                };

                // In this Children.Add overload the column comes before the row, so the logo goes
                // to column 2, row 0 and the title to column 1, row 0.
                grid.Children.Add(wlogo, 2, 0);
                grid.Children.Add(title, 1, 0);
                // The frame and the back image share column 0, row 0. The frame is added first, so
                // the image is drawn on top and the frame takes taps in the space around it.
                grid.Children.Add(backButtonBorder, 0, 0);
                grid.Children.Add(back, 0, 0);
                // One recognizer is shared by both the image and the frame, so both go through the
                // same ButtonClicked guard.
                TapGestureRecognizer backButtonTapped = new TapGestureRecognizer();
                // The handler sets the flag before it navigates, so a second tap that arrives
                // while the pop is still running finds the flag set and does nothing.
                backButtonTapped.Tapped += async(sender, e) =>
                {
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;
                        this.NavigateToLaunchScreen();
                    }
                };
                back.GestureRecognizers.Add(backButtonTapped);
                backButtonBorder.GestureRecognizers.Add(backButtonTapped);
                //--------------------------------END HEADER--------------------------

                Image calc = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.Calc.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Bold heading in grid2 row 1. SetColumnSpan below widens it to all three columns,
                // so it centres across the page.
                Label calcTitle = new Label
                {
                    Text = "Data Calculator",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize + 5,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Subtitle in grid2 row 5, also widened to all three columns below.
                Label calcSub = new Label
                {
                    Text = "Estimate your Monthly Usage",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 3,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // Each category label sits in column 1 of its 30-unit row (row 7 for email) and is
                // aligned to the row's bottom, so it rests just above its slider in the next row.
                Label emailText = new Label
                {
                    Text = "Emails - Sent and Received",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(20, 0, 0, 0)
                };

                // Range 0..20000 snapping to steps of 100. The matching Entry's MaxLength of 5
                // fits the largest value. The text handler clamps to this same 20000.
                emailSlider = new SfRangeSlider
                {
                    RangeEnd = 20000,
                    RangeStart = 0,
                    ShowRange = false,
                    ShowValueLabel = false,
                    ShowCustomLabel = false,
                    SnapsTo = SnapsTo.Ticks,
                    TickFrequency = 100,
                    TickPlacement = TickPlacement.OutsideTopLeft,
                    Maximum = 20000,
                    Value = 0,
                    TrackColor = Color.DarkGray,
                    Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                    KnobColor = Color.FromHex("#8dc63f"),
                    VerticalOptions = LayoutOptions.Start,
                };

                // Category icons sit in column 0 on the same row as their label. AspectFit keeps
                // the picture's proportions inside that narrow column.
                Image email = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.Email.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Typed input goes through the TextChanged handler below, which parses and clamps
                // it. The five-character limit matches 20000.
                emailDisplay = new Entry
                {
                    Text = "0",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 55,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 15, 20),
                    MaxLength = 5,
                    Keyboard = Keyboard.Numeric,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                // Stored inputs start at zero to match the sliders' initial Value, so the first
                // calcData call sums only the inputs the user has set.
                emails = 0;

                // The music category uses rows 9 and 10 of grid2.
                Label musicText = new Label
                {
                    Text = "Music - Hours Streamed",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(20, 0, 0, 0)
                };

                // Range 0..5000 with steps of 150. The four-character Entry below fits 5000.
                musicSlider = new SfRangeSlider
                {
                    RangeEnd = 5000,
                    RangeStart = 0,
                    ShowRange = false,
                    ShowValueLabel = false,
                    ShowCustomLabel = false,
                    SnapsTo = SnapsTo.Ticks,
                    TickFrequency = 150,
                    TickPlacement = TickPlacement.OutsideTopLeft,
                    Maximum = 5000,
                    Value = 0,
                    TrackColor = Color.DarkGray,
                    Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                    KnobColor = Color.FromHex("#8dc63f"),
                    VerticalOptions = LayoutOptions.Start,
                };

                // Icon for the music row, in column 0 beside the label.
                Image music = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.Music.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // WidthRequest 50 and MaxLength 4 are enough for the largest music value, 5000.
                // Only the email field is 55 wide, for its fifth digit.
                musicDisplay = new Entry
                {
                    Text = "0",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 15, 20),
                    MaxLength = 4,
                    Keyboard = Keyboard.Numeric,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                // Matches the music slider's starting Value of 0, as emails does for the email
                // slider.
                musicHours = 0;

                // The web category uses rows 11 and 12 of grid2.
                Label surfText = new Label
                {
                    Text = "Web - Hours Surfed",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(20, 0, 0, 0)
                };

                // Range 0..2000 with steps of 50.
                surfSlider = new SfRangeSlider
                {
                    RangeEnd = 2000,
                    RangeStart = 0,
                    ShowRange = false,
                    ShowValueLabel = false,
                    ShowCustomLabel = false,
                    SnapsTo = SnapsTo.Ticks,
                    TickFrequency = 50,
                    Value = 0,
                    TickPlacement = TickPlacement.OutsideTopLeft,
                    Maximum = 2000,
                    TrackColor = Color.DarkGray,
                    Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                    KnobColor = Color.FromHex("#8dc63f"),
                    VerticalOptions = LayoutOptions.Start,
                };

                // Icon for the web row, in column 0 beside the label.
                Image surf = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.Web.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Four characters fit the largest web value, 2000.
                surfDisplay = new Entry
                {
                    Text = "0",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 15, 20),
                    MaxLength = 4,
                    Keyboard = Keyboard.Numeric,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                // Matches the web slider's starting Value of 0.
                surfHours = 0;

                // The social category uses rows 13 and 14 of grid2.
                Label socialText = new Label
                {
                    Text = "Social Media - Posts with Photos",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(20, 0, 0, 0)
                };

                // Range 0..1000 with steps of 25.
                socialSlider = new SfRangeSlider
                {
                    RangeEnd = 1000,
                    RangeStart = 0,
                    Value = 0,
                    ShowRange = false,
                    ShowValueLabel = false,
                    ShowCustomLabel = false,
                    SnapsTo = SnapsTo.Ticks,
                    TickFrequency = 25,
                    TickPlacement = TickPlacement.OutsideTopLeft,
                    Maximum = 1000,
                    TrackColor = Color.DarkGray,
                    Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                    KnobColor = Color.FromHex("#8dc63f"),
                    VerticalOptions = LayoutOptions.Start,
                };

                // Icon for the social row, in column 0 beside the label.
                Image social = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.Social.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Four characters fit the largest post count, 1000.
                socialDisplay = new Entry
                {
                    Text = "0",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 15, 20),
                    MaxLength = 4,
                    Keyboard = Keyboard.Numeric,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                // Matches the social slider's starting Value of 0.
                socialPosts = 0;


                // The SD video category uses rows 15 and 16 of grid2.
                Label sdText = new Label
                {
                    Text = "SD Video - Hours Streamed",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(20, 0, 0, 0)
                };

                // Range 0..200 with steps of 5. The SD, HD and download fields use three
                // characters to fit 200.
                sdSlider = new SfRangeSlider
                {
                    RangeEnd = 200,
                    RangeStart = 0,
                    Value = 0,
                    ShowRange = false,
                    ShowValueLabel = false,
                    ShowCustomLabel = false,
                    SnapsTo = SnapsTo.Ticks,
                    TickFrequency = 5,
                    TickPlacement = TickPlacement.OutsideTopLeft,
                    Maximum = 200,
                    TrackColor = Color.DarkGray,
                    Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                    KnobColor = Color.FromHex("#8dc63f"),
                    VerticalOptions = LayoutOptions.Start,
                };

                // Icon for the SD row, in column 0 beside the label.
                Image sd = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.SD.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Three characters fit the SD limit of 200, but they also allow up to 999, so the
                // TextChanged clamp is what keeps typed values inside the range.
                sdDisplay = new Entry
                {
                    Text = "0",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 15, 20),
                    MaxLength = 3,
                    Keyboard = Keyboard.Numeric,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                // Matches the SD slider's starting Value of 0.
                sdHours = 0;


                // The HD video category uses rows 17 and 18 of grid2.
                Label hdText = new Label
                {
                    Text = "HD Video - Hours Streamed",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(20, 0, 0, 0)
                };

                // Same range and steps as the SD slider: 0 to 200 in steps of 5.
                hdSlider = new SfRangeSlider
                {
                    RangeEnd = 200,
                    RangeStart = 0,
                    ShowRange = false,
                    Value = 0,
                    ShowValueLabel = false,
                    ShowCustomLabel = false,
                    SnapsTo = SnapsTo.Ticks,
                    TickFrequency = 5,
                    TickPlacement = TickPlacement.OutsideTopLeft,
                    Maximum = 200,
                    TrackColor = Color.DarkGray,
                    Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                    KnobColor = Color.FromHex("#8dc63f"),
                    VerticalOptions = LayoutOptions.Start,
                };

                // Icon for the HD row, in column 0 beside the label.
                Image hd = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.HD.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Three characters, like the SD field. The clamp in its TextChanged handler limits
                // it to 200.
                hdDisplay = new Entry
                {
                    Text = "0",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 15, 20),
                    MaxLength = 3,
                    Keyboard = Keyboard.Numeric,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                // Matches the HD slider's starting Value of 0.
                hdHours = 0;

                // The downloads category uses rows 19 and 20 of grid2. Its unit is gigabytes, not
                // hours, which is why calcData gives it a one-gigabyte factor.
                Label downText = new Label
                {
                    Text = "Downloads - Software, Apps in GBs",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(20, 0, 0, 0)
                };

                // Same 0 to 200 range in steps of 5 as the two video sliders, here counting
                // gigabytes.
                downSlider = new SfRangeSlider
                {
                    RangeEnd = 200,
                    RangeStart = 0,
                    Value = 0,
                    ShowRange = false,
                    ShowValueLabel = false,
                    ShowCustomLabel = false,
                    SnapsTo = SnapsTo.Ticks,
                    TickFrequency = 5,
                    TickPlacement = TickPlacement.OutsideTopLeft,
                    Maximum = 200,
                    TrackColor = Color.DarkGray,
                    Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                    KnobColor = Color.FromHex("#8dc63f"),
                    VerticalOptions = LayoutOptions.Start,
                };

                // Icon for the downloads row, in column 0 beside the label.
                Image down = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.Download.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Three characters fit 200 GB. The TextChanged handler clamps anything higher.
                downDisplay = new Entry
                {
                    Text = "0",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 15, 20),
                    MaxLength = 3,
                    Keyboard = Keyboard.Numeric,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                // Matches the downloads slider's starting Value of 0.
                downHours = 0;

                // The gaming category uses rows 21 and 22 of grid2.
                Label gameText = new Label
                {
                    Text = "Gaming - Hours Spent Online",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(20, 0, 0, 0)
                };

                // Range 0..1000 with steps of 10. The gaming field allows four characters.
                gameSlider = new SfRangeSlider
                {
                    RangeEnd = 1000,
                    RangeStart = 0,
                    Value = 0,
                    ShowRange = false,
                    ShowValueLabel = false,
                    ShowCustomLabel = false,
                    SnapsTo = SnapsTo.Ticks,
                    TickFrequency = 10,
                    TickPlacement = TickPlacement.OutsideTopLeft,
                    Maximum = 1000,
                    TrackColor = Color.DarkGray,
                    Orientation = Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal,
                    KnobColor = Color.FromHex("#8dc63f"),
                    VerticalOptions = LayoutOptions.Start,
                };

                // Icon for the gaming row, in column 0 beside the label.
                Image game = new Image
                {
                    Source = ImageSource.FromResource("Dalvotra.images.Gaming.png"),
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // MaxLength 4 allows up to 9999, so the clamp in its TextChanged handler is what
                // holds typed values at 1000 or below.
                gameDisplay = new Entry
                {
                    Text = "0",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize - 4,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 50,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 15, 20),
                    MaxLength = 4,
                    Keyboard = Keyboard.Numeric,
                    HorizontalTextAlignment = TextAlignment.Center,
                };

                // Full-width reset button. It goes in the last grid2 row, 25, which is 40 units
                // high, and its Clicked event is wired to fixSlider below.
                Button fixSliders = new Button
                {
                    Text = "Reset Sliders",
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex("#008bce"),
                    FontSize = App.fontSize,
                };

                // Setting this after the button rather than beside the gaming Entry makes no
                // difference, because only calcData and fixSlider read the stored inputs.
                gameHours = 0;
                // data holds the total in kilobytes, the unit calcData sums in. The label built
                // next reads it for its starting text.
                data = 0;
                // Starts at "0KB", the same text the reset button writes.
                dataDisplay = new Label
                {
                    Text = Math.Round(data, 2) + "KB",
                    TextColor = Color.FromHex("$565656"),
                    FontSize = App.fontSize,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 10, 0, 0),
                };

                // Read-only bar that shows the total. InputTransparent keeps the user from
                // dragging it, the transparent thumb hides the knob, and ScaleY thickens the
                // track.
                progress = new Slider
                {
                    MinimumTrackColor = Color.FromHex("#8dc63f"),
                    MaximumTrackColor = Color.DarkGray,
                    InputTransparent = true,
                    IsVisible = true,
                    Maximum = 1.07374172988E+09,
                    ThumbColor = Color.Transparent,
                    ScaleY = 10,
                    VerticalOptions = LayoutOptions.Center,
                };

                // A one-column grid with no children, used only as a coloured band under the
                // calculator icon.
                Grid fixLayout = new Grid
                {
                    BackgroundColor = DalvotraColors.DalvotraBlue()
                };
                fixLayout.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                });
                // Wired before layout. fixSlider only touches the fields assigned above.
                fixSliders.Clicked += fixSlider;

                //--------------------------------END BODY--------------------------
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(5)
                });
                // Rows are numbered in the order they are added. Row 0 above is a 5-unit gap, and
                // this is row 1, which holds the title.
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });
                // Row 2, 50 units high, holds the calculator icon.
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(50)
                });
                // Row 3, 5 units high, holds the coloured band.
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(5)
                });
                // Row 4 has zero height, and nothing is placed in it.
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(0)
                });
                // Row 5 holds the subtitle. Row 6 below is a 5-unit gap before the first category.
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(25)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(5)
                });
                // From row 7 to row 22 the heights alternate 30 and 20. Each odd row holds a
                // category's icon, label and field, and the even row after it holds that
                // category's slider.
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(20)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(20)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(20)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(20)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(20)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(20)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(20)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(20)
                });
                // Row 23, 20 units high, holds the lower half of the total label and the top of
                // the progress bar.
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(20)
                });
                // Row 24, 30 units high, holds the rest of the progress bar.
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(30)
                });
                // Row 25, 40 units high, holds the reset button.
                grid2.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(40)
                });
                // Three star columns at 10/70/20: icon, label and the numeric field. Sliders span
                // all three.
                grid2.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(0.1, GridUnitType.Star)
                });
                grid2.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(0.7, GridUnitType.Star)
                });
                grid2.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(0.2, GridUnitType.Star)
                });
                // The three heading items all start in column 0 and are widened to all three
                // columns just below, so each centres across the full width.
                grid2.Children.Add(calc, 0, 2);
                grid2.Children.Add(calcTitle, 0, 1);
                grid2.Children.Add(calcSub, 0, 5);
                Grid.SetColumnSpan(calc, 3);
                Grid.SetColumnSpan(calcTitle, 3);
                Grid.SetColumnSpan(calcSub, 3);
                // The colour band spans columns 0-3 and sits only in row 3, which is 5 units high.
                grid2.Children.Add(fixLayout, 0, 3, 3, 4);

                // Email takes label row 7 and slider row 8. Each later category moves down two
                // rows in the same way.
                grid2.Children.Add(emailText, 1, 7);
                grid2.Children.Add(email, 0, 7);
                grid2.Children.Add(emailSlider, 0, 8);
                // The field spans the label row and the slider row and both right columns, so it
                // sits at the right end of its category. The same pattern repeats for each
                // category below.
                grid2.Children.Add(emailDisplay, 1, 7);
                // Starting in column 0 and spanning three columns, the slider runs the full width
                // under the icon and the label.
                Grid.SetColumnSpan(emailSlider, 3);
                Grid.SetColumnSpan(emailDisplay, 2);
                Grid.SetRowSpan(emailDisplay, 2);

                // Music: label row 9, slider row 10, laid out the same way as email.
                grid2.Children.Add(musicText, 1, 9);
                grid2.Children.Add(music, 0, 9);
                grid2.Children.Add(musicSlider, 0, 10);
                grid2.Children.Add(musicDisplay, 1, 9);
                Grid.SetColumnSpan(musicSlider, 3);
                Grid.SetColumnSpan(musicDisplay, 2);
                Grid.SetRowSpan(musicDisplay, 2);

                // Web: label row 11, slider row 12.
                grid2.Children.Add(surfText, 1, 11);
                grid2.Children.Add(surf, 0, 11);
                grid2.Children.Add(surfSlider, 0, 12);
                grid2.Children.Add(surfDisplay, 1, 11);
                Grid.SetColumnSpan(surfSlider, 3);
                Grid.SetColumnSpan(surfDisplay, 2);
                Grid.SetRowSpan(surfDisplay, 2);

                // Social: label row 13, slider row 14.
                grid2.Children.Add(socialText, 1, 13);
                grid2.Children.Add(social, 0, 13);
                grid2.Children.Add(socialSlider, 0, 14);
                grid2.Children.Add(socialDisplay, 1, 13);
                Grid.SetColumnSpan(socialSlider, 3);
                Grid.SetColumnSpan(socialDisplay, 2);
                Grid.SetRowSpan(socialDisplay, 2);

                // SD video: label row 15, slider row 16.
                grid2.Children.Add(sdText, 1, 15);
                grid2.Children.Add(sd, 0, 15);
                grid2.Children.Add(sdSlider, 0, 16);
                grid2.Children.Add(sdDisplay, 1, 15);
                Grid.SetColumnSpan(sdSlider, 3);
                Grid.SetColumnSpan(sdDisplay, 2);
                Grid.SetRowSpan(sdDisplay, 2);

                // HD video: label row 17, slider row 18.
                grid2.Children.Add(hdText, 1, 17);
                grid2.Children.Add(hd, 0, 17);
                grid2.Children.Add(hdSlider, 0, 18);
                grid2.Children.Add(hdDisplay, 1, 17);
                Grid.SetColumnSpan(hdSlider, 3);
                Grid.SetColumnSpan(hdDisplay, 2);
                Grid.SetRowSpan(hdDisplay, 2);

                // Downloads: label row 19, slider row 20.
                grid2.Children.Add(downText, 1, 19);
                grid2.Children.Add(down, 0, 19);
                grid2.Children.Add(downSlider, 0, 20);
                grid2.Children.Add(downDisplay, 1, 19);
                Grid.SetColumnSpan(downSlider, 3);
                Grid.SetColumnSpan(downDisplay, 2);
                Grid.SetRowSpan(downDisplay, 2);

                // Gaming: label row 21, slider row 22.
                grid2.Children.Add(gameText, 1, 21);
                grid2.Children.Add(game, 0, 21);
                grid2.Children.Add(gameSlider, 0, 22);
                grid2.Children.Add(gameDisplay, 1, 21);
                Grid.SetColumnSpan(gameSlider, 3);
                Grid.SetColumnSpan(gameDisplay, 2);
                Grid.SetRowSpan(gameDisplay, 2);

                // The total spans rows 22-23 and all columns. The bar below spans rows 23-24.
                grid2.Children.Add(dataDisplay, 0, 22);
                // The bar starts in row 23 and spans two rows. Its ScaleY stretch makes it look
                // taller than those rows.
                grid2.Children.Add(progress, 0, 23);
                // The reset button takes row 25 alone. Row 24 is left to the bar.
                grid2.Children.Add(fixSliders, 0, 25);
                Grid.SetColumnSpan(progress, 3);
                Grid.SetColumnSpan(dataDisplay, 3);
                Grid.SetRowSpan(dataDisplay, 2);
                Grid.SetRowSpan(progress, 2);
                Grid.SetColumnSpan(fixSliders, 3);

                // Starts in KB to match the initial "0KB" text. calcData resets it on every call
                // in any case.
                dataType = 0;

                //events
                emailDisplay.TextChanged += (object sender, TextChangedEventArgs args) =>
                {
                    // Parse failures fall into the catch, which puts both the field and the slider
                    // back to 0. Clearing the field is one such case: for empty text the first
                    // test is true, int.Parse("") throws, and the field shows "0" again.
                    try
                    {
                        if (emailDisplay.Text != null || emailDisplay.Text.Length > 0)
                        {
                            // With at most five characters the number always fits in an int, so it
                            // cannot overflow. A lone "-" or any other text that is not a number
                            // throws and is handled by the catch.
                            int textValue = int.Parse(emailDisplay.Text);
                            // Rewriting the text to the limit raises TextChanged again. That
                            // nested call parses "20000" and sets the slider to it before this
                            // call continues.
                            if (textValue >= 20001)
                            {
                                emailDisplay.Text = "20000";
                            }
                            if (textValue <= -1)
                            {
                                emailDisplay.Text = "0";
                            }
                            // The stored emails value is not written here. Only the slider's
                            // ValueChanging handler updates it.
                            emailSlider.Value = textValue;
                        }
                        else if (emailDisplay == null || emailDisplay.Text.Length < 1)
                        {
                            emailDisplay.Text = "0";
                            emailSlider.Value = 0;
                        }
                    }
                    catch
                    {
                        // Writing "0" raises TextChanged again, but "0" parses cleanly, so the
                        // nested call ends in the normal branch and does not loop.
                        emailDisplay.Text = "0";
                        emailSlider.Value = 0;
                    }
                };
                // Slider to text. Writing Text raises the TextChanged handler above, which sets
                // the slider back to the same value. The stored count is updated before calcData
                // reads it.
                emailSlider.ValueChanging += (object sender, ValueEventArgs args) =>
                {
                    emailDisplay.Text = string.Format("{0}", args.Value);
                    emails = args.Value;
                    calcData();
                };

                // Same text-to-slider sync as the email field, with the bound 5000.
                musicDisplay.TextChanged += (object sender, TextChangedEventArgs args) =>
                {
                    try
                    {
                        if (musicDisplay.Text != null || musicDisplay.Text.Length > 0)
                        {
                            int textValue = int.Parse(musicDisplay.Text);
                            // 5001 and above is rewritten as "5000", the music slider's Maximum.
                            if (textValue >= 5001)
                            {
                                musicDisplay.Text = "5000";
                            }
                            if (textValue <= -1)
                            {
                                musicDisplay.Text = "0";
                            }
                            musicSlider.Value = textValue;
                        }
                        else if (musicDisplay == null || musicDisplay.Text.Length < 1)
                        {
                            musicDisplay.Text = "0";
                            musicSlider.Value = 0;
                        }
                    }
                    catch
                    {
                        musicDisplay.Text = "0";
                        musicSlider.Value = 0;
                    }
                };
                // Same as the email slider; stores music hours before recomputing.
                musicSlider.ValueChanging += (object sender, ValueEventArgs args) =>
                {
                    // Unlike the SD, HD and download handlers, the value is written without
                    // rounding.
                    musicDisplay.Text = string.Format("{0}", args.Value);
                    musicHours = args.Value;
                    calcData();
                };

                // Same text-to-slider sync as the email field, with the bound 2000.
                surfDisplay.TextChanged += (object sender, TextChangedEventArgs args) =>
                {
                    try
                    {
                        if (surfDisplay.Text != null || surfDisplay.Text.Length > 0)
                        {
                            int textValue = int.Parse(surfDisplay.Text);
                            // 2001 and above is rewritten as "2000", the web slider's Maximum.
                            if (textValue >= 2001)
                            {
                                surfDisplay.Text = "2000";
                            }
                            if (textValue <= -1)
                            {
                                surfDisplay.Text = "0";
                            }
                            surfSlider.Value = textValue;
                        }
                        else if (surfDisplay == null || surfDisplay.Text.Length < 1)
                        {
                            surfDisplay.Text = "0";
                            surfSlider.Value = 0;
                        }
                    }
                    catch
                    {
                        surfDisplay.Text = "0";
                        surfSlider.Value = 0;
                    }
                };
                // Same as the email slider; stores web hours before recomputing.
                surfSlider.ValueChanging += (object sender, ValueEventArgs args) =>
                {
                    // Stores web hours, which calcData charges at 15360 KB each, so one hour shows
                    // as "15MB".
                    surfDisplay.Text = string.Format("{0}", args.Value);
                    surfHours = args.Value;
                    calcData();
                };

                // Same text-to-slider sync as the email field, with the bound 1000.
                socialDisplay.TextChanged += (object sender, TextChangedEventArgs args) =>
                {
                    try
                    {
                        if (socialDisplay.Text != null || socialDisplay.Text.Length > 0)
                        {
                            int textValue = int.Parse(socialDisplay.Text);
                            // 1001 and above is rewritten as "1000", the social slider's Maximum.
                            if (textValue >= 1001)
                            {
                                socialDisplay.Text = "1000";
                            }
                            if (textValue <= -1)
                            {
                                socialDisplay.Text = "0";
                            }
                            socialSlider.Value = textValue;
                        }
                        else if (socialDisplay == null || socialDisplay.Text.Length < 1)
                        {
                            socialDisplay.Text = "0";
                            socialSlider.Value = 0;
                        }
                    }
                    catch
                    {
                        socialDisplay.Text = "0";
                        socialSlider.Value = 0;
                    }
                };
                // Same as the email slider; stores post count before recomputing.
                socialSlider.ValueChanging += (object sender, ValueEventArgs args) =>
                {
                    // Each post is charged 3072 KB in calcData, so one post alone shows as "3MB".
                    socialDisplay.Text = string.Format("{0}", args.Value);
                    socialPosts = args.Value;
                    calcData();
                };

                // Same text-to-slider sync as the email field, with the bound 200.
                sdDisplay.TextChanged += (object sender, TextChangedEventArgs args) =>
                {
                    try
                    {
                        if (sdDisplay.Text != null || sdDisplay.Text.Length > 0)
                        {
                            int textValue = int.Parse(sdDisplay.Text);
                            // Any number from 201 up is rewritten as "200". Since the field allows
                            // three characters, 999 is the highest value that can reach this test.
                            if (textValue >= 201)
                            {
                                sdDisplay.Text = "200";
                            }
                            if (textValue <= -1)
                            {
                                sdDisplay.Text = "0";
                            }
                            sdSlider.Value = textValue;
                        }
                        else if (sdDisplay == null || sdDisplay.Text.Length < 1)
                        {
                            sdDisplay.Text = "0";
                            sdSlider.Value = 0;
                        }
                    }
                    catch
                    {
                        sdDisplay.Text = "0";
                        sdSlider.Value = 0;
                    }
                };
                sdSlider.ValueChanging += (object sender, ValueEventArgs args) =>
                {
                    // The value is rounded for display only. The stored hours keep the slider's
                    // exact value.
                    sdDisplay.Text = string.Format("{0}", Math.Round(args.Value));
                    // Each SD hour is charged 428600 KB in calcData, so one hour alone shows as
                    // 418.55 MB.
                    sdHours = args.Value;
                    calcData();
                };

                // Same text-to-slider sync as the email field, with the bound 200.
                hdDisplay.TextChanged += (object sender, TextChangedEventArgs args) =>
                {
                    try
                    {
                        if (hdDisplay.Text != null || hdDisplay.Text.Length > 0)
                        {
                            int textValue = int.Parse(hdDisplay.Text);
                            // As with SD, 201 and above is rewritten as "200".
                            if (textValue >= 201)
                            {
                                hdDisplay.Text = "200";
                            }
                            if (textValue <= -1)
                            {
                                hdDisplay.Text = "0";
                            }
                            hdSlider.Value = textValue;
                        }
                        else if (hdDisplay == null || hdDisplay.Text.Length < 1)
                        {
                            hdDisplay.Text = "0";
                            hdSlider.Value = 0;
                        }
                    }
                    catch
                    {
                        hdDisplay.Text = "0";
                        hdSlider.Value = 0;
                    }
                };
                hdSlider.ValueChanging += (object sender, ValueEventArgs args) =>
                {
                    // Rounded for display only, as with SD.
                    hdDisplay.Text = string.Format("{0}", Math.Round(args.Value));
                    // Each HD hour is charged 2063464.91 KB, the largest per-hour cost of any
                    // category.
                    hdHours = args.Value;
                    calcData();
                };

                // Same text-to-slider sync as the email field, with the bound 200, counted in GBs.
                downDisplay.TextChanged += (object sender, TextChangedEventArgs args) =>
                {
                    try
                    {
                        if (downDisplay.Text != null || downDisplay.Text.Length > 0)
                        {
                            int textValue = int.Parse(downDisplay.Text);
                            // 201 GB and above is rewritten as "200".
                            if (textValue >= 201)
                            {
                                downDisplay.Text = "200";
                            }
                            if (textValue <= -1)
                            {
                                downDisplay.Text = "0";
                            }
                            downSlider.Value = textValue;
                        }
                        else if (downDisplay == null || downDisplay.Text.Length < 1)
                        {
                            downDisplay.Text = "0";
                            downSlider.Value = 0;
                        }
                    }
                    catch
                    {
                        downDisplay.Text = "0";
                        downSlider.Value = 0;
                    }
                };
                downSlider.ValueChanging += (object sender, ValueEventArgs args) =>
                {
                    // Rounded for display only. The stored value is in GBs, despite the field
                    // name.
                    downDisplay.Text = string.Format("{0}", Math.Round(args.Value));
                    // Each unit is charged 1048576 KB in calcData, which is exactly one gigabyte.
                    downHours = args.Value;
                    calcData();
                };

                // Same text-to-slider sync as the email field, with the bound 1000.
                gameDisplay.TextChanged += (object sender, TextChangedEventArgs args) =>
                {
                    try
                    {
                        if (gameDisplay.Text != null || gameDisplay.Text.Length > 0)
                        {
                            int textValue = int.Parse(gameDisplay.Text);
                            // 1001 and above is rewritten as "1000", the gaming slider's Maximum.
                            if (textValue >= 1001)
                            {
                                gameDisplay.Text = "1000";
                            }
                            if (textValue <= -1)
                            {
                                gameDisplay.Text = "0";
                            }
                            gameSlider.Value = textValue;
                        }
                        else if (gameDisplay == null || gameDisplay.Text.Length < 1)
                        {
                            gameDisplay.Text = "0";
                            gameSlider.Value = 0;
                        }
                    }
                    catch
                    {
                        gameDisplay.Text = "0";
                        gameSlider.Value = 0;
                    }
                };
                // Same as the email slider; stores gaming hours before recomputing.
                gameSlider.ValueChanging += (object sender, ValueEventArgs args) =>
                {
                    gameDisplay.Text = string.Format("{0}", args.Value);
                    gameHours = args.Value;
                    // Each gaming hour is charged 25600 KB, so one hour alone shows as "25MB".
                    calcData();
                };
            }
            catch (Exception e)
            {
                // Logged at Info level rather than as an error. The user sees a popup only when
                // App.displayErrorMSG is on, and the push is not awaited.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Info, e);
                if (App.displayErrorMSG)
                {
                    // The full exception text goes to the console only when error messages are
                    // enabled. The popup itself shows a fixed two-line message, not the exception.
                    System.Console.WriteLine(e.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                }
            }
        }
        /// <summary>
        /// Only forwards to the base page. It adds no behaviour of its own.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Like OnAppearing, it only calls the base page. The swipe gesture is turned back on in
        /// NavigateToLaunchScreen, not here.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Routes the hardware back button through the same one-shot guard as the on-screen back
        /// image. Returning true stops the platform's default back handling, so the page is popped
        /// only once, by NavigateToLaunchScreen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;
                this.NavigateToLaunchScreen();
            }
            // True is returned even when the flag is already set, so further presses are swallowed
            // while the first pop is running.
            return true;
        }

        /// <summary>
        /// Pops this page off the navigation stack. Master-detail swipe gestures are turned back on
        /// first, because the constructor disabled them for as long as this page is shown. The
        /// method is async void, so failures are caught and reported here, since no caller can
        /// observe them.
        /// </summary>
        private async void NavigateToLaunchScreen()
        {
            try
            {
                // Must run before the pop so the gesture setting is restored even if PopAsync
                // throws.
                App.MasterDetailPage.IsGestureEnabled = true;
                // Only this page is popped. ButtonClicked stays set afterwards, so no later tap or
                // press reaches this method again.
                await this.Navigation.PopAsync();
            }
            catch (Exception e)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Info, e);
                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(e.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // Here the popup push is awaited, unlike in the constructor and the reset
                    // handler, because this method is already async.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                }
            }
        }

    //---------------VARIABLES-----------------
        SfRangeSlider emailSlider;
        /// <summary>
        /// Each Entry mirrors its slider and is the field the user types into. The TextChanged and
        /// ValueChanging handlers keep each pair in step.
        /// </summary>
        Entry emailDisplay;
        SfRangeSlider musicSlider;
        Entry musicDisplay;
        SfRangeSlider surfSlider;
        Entry surfDisplay;
        SfRangeSlider socialSlider;
        Entry socialDisplay;
        SfRangeSlider sdSlider;
        Entry sdDisplay;
        SfRangeSlider hdSlider;
        Entry hdDisplay;
        SfRangeSlider downSlider;
        Entry downDisplay;
        SfRangeSlider gameSlider;
        Entry gameDisplay;
        /// <summary>
        /// A standard Xamarin.Forms Slider rather than an SfRangeSlider, used only as a bar that
        /// displays the total.
        /// </summary>
        Slider progress;
        /// <summary>
        /// Total in kilobytes, set by calcData or cleared by fixSlider.
        /// </summary>
        double data;
        /// <summary>
        /// Shows the total with its unit suffix. calcData and fixSlider are the only methods that
        /// write it after construction.
        /// </summary>
        Label dataDisplay;
        /// <summary>
        /// These eight doubles are the inputs calcData sums. Outside the constructor, only the
        /// ValueChanging handlers and fixSlider write them.
        /// </summary>
        double emails;
        double musicHours;
        double surfHours;
        double socialPosts;
        double sdHours;
        double hdHours;
        double downHours;
        double gameHours;
        /// <summary>
        /// Index of the unit last shown: 0 = KB, 1 = MB, 2 = GB, 3 = TB. The ladder in calcData
        /// relies on these values.
        /// </summary>
        double dataType; //0 = kb, 1 = mb, 2 = gb, 3 = tb
    //-------------------END-------------------

        void fixSlider(object sender, EventArgs e)
        {
            // Every Text = "0" write raises that field's TextChanged handler, which parses "0" and
            // sets the slider to 0 again. Each slider and its field therefore agree before the
            // stored inputs are cleared.
            try
            {
                emailSlider.Value = 0;
                emailDisplay.Text = "0";

                musicSlider.Value = 0;
                musicDisplay.Text = "0";

                surfSlider.Value = 0;
                surfDisplay.Text = "0";

                socialSlider.Value = 0;
                socialDisplay.Text = "0";

                sdSlider.Value = 0;
                sdDisplay.Text = "0";

                hdSlider.Value = 0;
                hdDisplay.Text = "0";

                downSlider.Value = 0;
                downDisplay.Text = "0";

                gameSlider.Value = 0;
                gameDisplay.Text = "0";

                // Cleared here because calcData, which normally drives the bar, is not called by
                // this reset.
                progress.Value = 0;

                // The stored inputs are cleared directly, not through the slider handlers, so the
                // total and its label are cleared by hand on the next two lines.
                emails = musicHours = surfHours = socialPosts = sdHours = hdHours = downHours = gameHours = 0;
                data = 0;
                // Writes "0KB" with no space, while calcData's all-zero case writes "0 KB".
                dataDisplay.Text = Math.Round(data, 2) + "KB";
            }
            catch (Exception error)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Info, error);
                if (App.displayErrorMSG)
                {
                    System.Console.WriteLine(error.ToString());
                    PopupPage popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                }
            }
        }

        /// <summary>
        /// Recomputes the estimated monthly total from the eight stored inputs and shows it in the
        /// largest fitting unit. Every slider's ValueChanging handler calls it, and it always
        /// returns true. The total is kept in kilobytes. For example, 100 emails and 2 HD hours
        /// give 100 * 90 + 2 * 2063464.91 = 4135929.82 KB, which is about 3.94 GB.
        /// </summary>
        bool calcData()
        {
            // Each factor is the KB cost of one unit of that input. The download factor 1048576 is
            // 1024 * 1024 KB, which is one gigabyte, because that slider counts GBs rather than
            // hours.
            data = emails * 90 + musicHours * 61440 + surfHours * 15360 + 
                   socialPosts * 3072 + sdHours * 428600 + hdHours * 2063464.91 +
                   downHours * 1048576 + gameHours * 25600;


            // The unit is reset to KB on every call, so the checks below always start from the
            // bottom and step upward one unit at a time. Each check needs the unit the previous
            // one set, so their order matters.
            dataType = 0;
            // The progress bar takes the raw KB total. Values past its Maximum are held at the
            // full mark.
            progress.Value = data;

            // Exactly 1024 KB still shows as "1024KB", because the MB step only starts above 1024.
            if (data <= 1024 && dataType == 0)
            {
                // One email, 90 KB, ends here as "90KB". No later step fires for it, because each
                // one needs a total above 1024.
                dataDisplay.Text = Math.Round(data , 2) + "KB";
                dataType = 0;
            }

            // For example, 2048 KB shows as "2MB" and sets the unit to 1, so the GB check below
            // can run next.
            if ((data > 1024 && dataType == 0) || (data < 1024 && dataType == 2))
            {
                // One music hour, 61440 KB, shows as "60MB" (61440 / 1024) and stops here, because
                // it is below 1024 * 1024. One SD hour, 428600 KB, shows as "418.55MB".
                dataDisplay.Text = Math.Round(data / 1024, 2) + "MB";
                dataType = 1;
            }

            // For example, 5000000 KB first becomes MB here and then "4.77GB", because the step
            // above has set the unit to 1.
            if ((data > 1024 * 1024 && dataType == 1) || (data < 1024 * 1024 && dataType == 3))
            {
                // One HD hour, 2063464.91 KB, is 2015.10 MB and then "1.97GB", the GB text
                // replacing the MB text written just above. One downloaded GB, exactly 1048576 KB,
                // fails the strict greater-than and stays at "1024MB".
                dataDisplay.Text = Math.Round(data / 1024 / 1024, 2) + "GB";
                dataType = 2;
            }

            // Only reached after the GB step above has fired in this same call, so the total must
            // be over 1024^3 KB.
            if (data > 1024 * 1024 * 1024 && dataType == 2)
            {
                // 1024 * 1024 * 1024 is int arithmetic giving 1073741824, which still fits in an
                // int. With every slider at its Maximum the total is 1076520182 KB, just over that
                // bound, and it shows as "1TB" after 1.0026 is rounded to two places.
                dataDisplay.Text = Math.Round(data / 1024 / 1024 / 1024, 2) + "TB";
                dataType = 3;
            }

            // When every input is zero, the text "0 KB" (with a space) replaces whatever the
            // ladder above wrote.
            if (emails == 0 && musicHours == 0 && surfHours == 0 && socialPosts == 0 && sdHours == 0 && hdHours == 0 && downHours == 0 && gameHours == 0)
            {
                dataDisplay.Text = "0 KB";
                dataType = 0;
            }
            return true;

        }
    }
}
