/*
 * Builds and shows a help popup with fixed troubleshooting tips for antenna placement. Each time
 * the page appears, InitView builds a titled grid holding a scrollable list of tips and an OK
 * button. It wraps the grid in a rounded frame and puts that frame into stack on a transparent
 * background. Pressing OK removes this page from the Rg popup navigation stack with animation.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;

namespace Dalvotra.CustomViews.PopupPageViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {

        public InfoPopupPage()
        {
            InitializeComponent();
        }

        #region -- Overrides --
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view is rebuilt on every appearance, so stack.Content is replaced each time
            // rather than added to.
            InitView();
        }
        #endregion

        private void InitView()
        {
            SizableFontLabel label = new SizableFontLabel { Text = "Having trouble?" };
            label.NamedFontSize = NamedSize.Large;
            label.FontSizeFactor = 1.25;
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.VerticalTextAlignment = TextAlignment.Center;

            Button b = new Button { Text = "OK"  };
            b.BackgroundColor = DalvotraColors.DalvotraBlue();
            b.Margin = new Thickness(40, 10, 40, 0);
            b.TextColor = Color.White;
            b.CornerRadius = 5;

            Grid g = new Grid {
                ColumnSpacing = 0
            };
            // Star heights split the grid 0.15 : 0.7 : 0.15 for title, tips and button; on a grid
            // 400 units tall that gives 60, 280 and 60.
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
            // Two equal columns are defined, but every child spans both, so each row uses the full
            // width.
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            g.Children.Add(label, 0, 0);
            Grid.SetColumnSpan(label, 2);

            StackLayout items = new StackLayout();
            items.Margin = new Thickness(15, 0, 15, 0);
            // Each tip ends in two newlines, which adds blank lines below it so the separate
            // labels stand apart vertically.
            items.Children.Add(new Label { Text = "- Move Dalvotra antenna closer to a window\n\n" });
            items.Children.Add(new Label { Text = "- Raise Dalvotra antenna to clear obstructions\n\n" });
            items.Children.Add(new Label { Text = "- Check Map View mode to make sure network towers are within range of your Dalvotra antenna\n\n" });
            items.Children.Add(new Label { Text = "- Press the Pause button at the bottom of the screen to allow you to look freely at the channels you have; restart when ready\n\n" });
            items.Children.Add(new Label { Text = "- Wait 8-12 seconds before moving Dalvotra antenna to a different location to give antenna enough time to evaluate the location\n\n" });
            items.Children.Add(new Label { Text = "- Yellow (Moderate) channels, although possibly viewable, might have pixelation\n\n" });

            // The tips sit in a ScrollView, so all six can still be reached by scrolling when the
            // middle row is short.
            ScrollView scrollView = new ScrollView {
                Content = items
            };
            g.Children.Add(scrollView, 0, 1);
            Grid.SetColumnSpan(scrollView, 2);

            g.Children.Add(b, 0, 2);
            Grid.SetColumnSpan(b, 2);

            Frame f = new Frame {
                Margin = new Thickness(0),
                Padding = new Thickness(10),
                CornerRadius = 10,
                Content = g
            };

            // The handler is attached to the newly created button, so rebuilding on a later
            // appearance does not pile up handlers on one button.
            b.Clicked += OkButton_Clicked;
            this.stack.BackgroundColor = Color.Transparent;
            this.stack.Content = f;
        }
        /// <summary>
        /// Passing true animates the removal of this popup.
        /// </summary>
        private async void OkButton_Clicked(object sender, EventArgs e)
        {
            // Close Popup Window
            await PopupNavigation.Instance.RemovePageAsync(this, true);
        }
    }
}
