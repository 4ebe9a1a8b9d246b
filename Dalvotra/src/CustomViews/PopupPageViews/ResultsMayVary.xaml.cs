/*
 * Shows a popup of reception tips with a title, a scrolling list of notes and an OK button that
 * closes it. The constructor only stores whether to show the amplifier note. The layout is built
 * in code on each OnAppearing, after InitializeComponent has created the XAML-declared stack
 * element that receives it. Tapping OK removes this page from the popup navigation.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.CustomViews.PopupPageViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultsMayVary : Rg.Plugins.Popup.Pages.PopupPage
    {
        private bool hasboost;
        public ResultsMayVary(bool hasBoost = false)
        {
            InitializeComponent();
            hasboost = hasBoost;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the layout is rebuilt and the stack element's content
            // is replaced each time the popup is shown.
            InitView();
        }

        void InitView()
        {
            SizableFontLabel titleLabel = new SizableFontLabel
            {
                Text = "Results may vary",
                NamedFontSize = NamedSize.Large,
                FontSizeFactor = 1.25,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            Button okButton = new Button
            {
                Text = "OK",
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                Margin = new Thickness(40, 10, 40, 0),
                TextColor = Color.White,
                CornerRadius = 5
            };

            Grid grid = new Grid
            { 
                ColumnSpacing = 0
            };
            // The rows take 15%, 70% and 15% of the height for the title, the scrollable notes and
            // the OK button. Star values are relative, so .15 of a total of 1.0 gives the title
            // 15%.
            grid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(.15, GridUnitType.Star)});
            grid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(.70, GridUnitType.Star)});
            grid.RowDefinitions.Add(new RowDefinition{ Height = new GridLength(.15, GridUnitType.Star)});
            grid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) });

            grid.Children.Add(titleLabel, 0, 0);
            Grid.SetColumnSpan(titleLabel, 2);

            StackLayout content = new StackLayout
            { 
                Margin = new Thickness(15, 0, 15,0)
            };
            content.Children.Add(new Label{ Text = "- Your results may vary due to weather, mounting location, time of day, etc.\n\n" });
            content.Children.Add(new Label{ Text = "- Run a channel scan on your TV every few weeks to capture any new TV channels, especially due to FCC Repack/ATSC 3.0 changes throughout 2020\n\n" });            
            // The label is always added to the stack layout but stays hidden unless the
            // constructor received true, so the list has the same children either way.
            Label boostLabel = new Label { Text = "- Onboard switchable (distribution) amplifier – may be helpful with long cable runs and/or multiple TVs. Adjust the distribution amplifier setting at the bottom of the screen or in the Settings screen.\n\n", IsVisible = false };
            if (hasboost)
            {
                boostLabel.IsVisible = true;
            }
            content.Children.Add(boostLabel);

            // Wrapping the notes in a ScrollView lets them grow taller than the 70% row and still
            // be reached by scrolling.
            ScrollView contentScrollView = new ScrollView();
            contentScrollView.Content = content;

            grid.Children.Add(contentScrollView, 0, 1);
            Grid.SetColumnSpan(contentScrollView, 2);

            grid.Children.Add(okButton, 0, 2);
            Grid.SetColumnSpan(okButton, 2);

            Frame stack = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(10, 10, 10, 10),
                CornerRadius = 10,
                Content = grid
            };
            okButton.Clicked += OkButton_Clicked;
            // this.stack is the element declared in XAML, and the local Frame named stack shadows
            // it here. The Frame becomes its content.
            this.stack.BackgroundColor = Color.Transparent;
            this.stack.Content = stack;
        }
        async void OkButton_Clicked(object sender, EventArgs e)
        {
            // Removes this particular popup instance rather than whichever popup is on top.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
