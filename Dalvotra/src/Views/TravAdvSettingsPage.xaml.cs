/*
 * Builds the Advanced Settings page entirely in code on top of the two grids, grid and layout,
 * that the page's markup supplies. The header grid gets a logo and a back button whose tap handler
 * pops this page. The body grid gets a title, an icon, a thin blue rule, a Factory Reset row with
 * a Reset button, and a Transponders row with an edit button. Text sizes scale from the screen
 * width. The Transponders value label is kept in a public property so its text can be changed
 * after construction.
 */
using System;
using Dalvotra.Utility;
using Dalvotra.ViewModels.Trav;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravAdvSettingsPage : ContentPage
    {
        TravAdvSettingsPageViewModel viewModel;
        public string imagePath { get; set; }
        /// <summary>
        /// Guard for the back button. Once it is true, further taps are ignored, so several fast
        /// taps cannot pop more than one page. Nothing in this constructor clears it again.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Holds the label that shows the transponder status, initially "Using defaults", so its
        /// text can be replaced without searching the visual tree.
        /// </summary>
        public Label TransponderValueLabel { get; set; }

        public TravAdvSettingsPage()
        {
            // Must run before anything below, because grid and layout are only populated by it;
            // touching them earlier would fail.
            InitializeComponent();
            this.viewModel = new TravAdvSettingsPageViewModel();
            // ImageSource.FromResource needs the full embedded-resource name, so each file name is
            // appended to this prefix, e.g. "Dalvotra.images.Edit.png".
            imagePath = "Dalvotra.images.";
            // The string converts to a file image source, so this picture loads from platform
            // resources rather than from the embedded "Dalvotra.images." resources the other
            // images use.
            BackgroundImageSource = "Background960x1440.png";

            // One fixed 45-unit header row. The three star columns split the width 15/60/25: on a
            // 360-wide screen that is about 54, 216 and 90 before spacing.
            grid.RowDefinitions.Add(new RowDefinition { Height = 45 });

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });

            grid.BackgroundColor = Color.FromHex("#6D6E71");

            var screenWidth = App.ScreenWidth / App.PixelDensity;

            // Base font size for the body labels. For a 360-wide screen: 360 × .125 = 45, / 3 =
            // 15, × .8 = 12. Headings use 14 and detail lines use 12.
            var param = screenWidth * .125 / 3 * .8;

            ButtonClicked = false;

            Image image = new Image
            {
                Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 5, 5),
                Opacity = 1
            };


            Frame backFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
            };

            ImageButton imageB = new ImageButton
            {
                Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 5, 5, 5),
                Opacity = 1
            };

            imageB.Clicked += async delegate (object sender, EventArgs e)
            {
                // The flag is set before awaiting PopAsync, so a second tap arriving during the
                // pop animation already sees true.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    await Navigation.PopAsync();
                }
            };
            imageB.BackgroundColor = Color.Transparent;
            Label espageh = new Label { Text = "Advanced Settings", TextColor = Color.White, FontSize = App.fontSize + 5 };
            espageh.VerticalOptions = LayoutOptions.Center;
            espageh.Margin = new Thickness(25, 0, 0, 0);

            Image menu = new Image
            {
                Source = ImageSource.FromResource(imagePath + "MenuButtonWhite.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 20,
            };

            // The logo goes in the right header column. The back frame and back button share the
            // left cell. The frame is added first, so it sits beneath the button and does not
            // cover it.
            grid.Children.Add(image, 2, 0);
            grid.Children.Add(backFrame, 0, 0);
            grid.Children.Add(imageB, 0, 0);

            Label espage = new Label { Text = "Advanced Settings", FontAttributes = FontAttributes.Bold, FontSize = App.fontSize + 5, TextColor = Color.FromHex("#565656")};
            espage.HorizontalOptions = LayoutOptions.Center;
            espage.VerticalOptions = LayoutOptions.Center;

            Image direct = new Image
            {
                Source = ImageSource.FromResource(imagePath + "AdvancedSettings.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };


            Grid grid3 = new Grid();
            // This grid has no content; it shows as a blue rule whose height comes from the 5-unit
            // row it is placed in.
            grid3.BackgroundColor = DalvotraColors.DalvotraBlue();
            grid3.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            
            Label label = new Label { Text = "Factory Reset", FontSize = param + 2, TextColor = DalvotraColors.DalvotraBlue(), };
            label.VerticalOptions = LayoutOptions.Center;
            label.HorizontalOptions = LayoutOptions.Start;

            Label label1 = new Label { Text = "Factory Reset all Settings", FontSize = param, TextColor = Color.FromHex("#565656") };
            label1.VerticalOptions = LayoutOptions.Center;
            label1.HorizontalOptions = LayoutOptions.Start;

            var button = new Button() { Text ="Reset", FontSize = App.fontSize, BackgroundColor = Color.FromHex("#008bce"), TextColor = Color.White};
            button.VerticalOptions = LayoutOptions.Center;
            button.HorizontalOptions = LayoutOptions.Center;

            Label transponder = new Label { Text = ("Transponders"), TextColor = DalvotraColors.DalvotraBlue(), FontSize = param + 2 };
            transponder.HorizontalOptions = LayoutOptions.Start;
            transponder.VerticalOptions = LayoutOptions.Center;

            Label transponderValue = new Label { Text = "Using defaults", TextColor = Color.FromHex("#565656"), FontSize = param };
            transponderValue.HorizontalOptions = LayoutOptions.Start;
            transponderValue.VerticalOptions = LayoutOptions.Center;
            this.TransponderValueLabel = transponderValue;


            ImageButton EditButton = new ImageButton
            {
                Source = ImageSource.FromResource(imagePath + "Edit.png"),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };

            // The six star weights sum to 1.0, so each is a fraction of the width. Columns 0 and 5
            // are 10% margins, and column 3 takes 40%.
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.4, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.2, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });

            // Fixed row heights, by index: 1 title, 2 icon, 4 blue rule, 7–8 Factory Reset, 10–11
            // Transponders. Rows 13–14 add trailing space. The remaining small rows are spacers.
            // Moving a control means changing both its row index here and in the Add calls below.
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });

            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            layout.Children.Add(espage, 0, 1);
            layout.Children.Add(direct, 0, 2);

            // The rule spans columns 1–4, leaving the 10% outer margins empty on both sides.
            layout.Children.Add(grid3, 1, 4);
            Grid.SetColumnSpan(espage, 6);
            Grid.SetColumnSpan(direct, 6);
            Grid.SetColumnSpan(grid3, 4);

            // The heading spans columns 1–3 with the Reset button in column 4 on the same row. The
            // detail line starts one column further in (2–4), giving it an indent beneath the
            // heading.
            layout.Children.Add(label, 1, 7);
            layout.Children.Add(button, 4, 7);
            layout.Children.Add(label1, 2, 8);
            Grid.SetColumnSpan(label, 3);
            Grid.SetColumnSpan(label1, 3);
            
            // Same pattern as the Factory Reset block: heading in row 10 with the edit button in
            // column 4, and the value label indented in row 11.
            layout.Children.Add(transponder, 1, 10);
            layout.Children.Add(transponderValue, 2, 11);
            layout.Children.Add(EditButton, 4, 10);
            Grid.SetColumnSpan(transponder, 3);
            Grid.SetColumnSpan(transponderValue, 3);
        }

    }
}
