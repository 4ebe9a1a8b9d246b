/*
 * Builds a fixed header with a logo image on the left and a vertically centred stack of two labels
 * on the right, all inside a shadowless rounded frame. The constructor builds everything once
 * through InitView. InitView reads the static display image and display name from
 * QuickPointBasePage at that moment, so reassigning those statics afterwards does not update an
 * existing header.
 */
using System;
using Dalvotra.CustomViews.Components;
using Dalvotra.SmartWaveViews;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.HeaderViews {
    public class SWHomePageHeaderView : ContentView {
        Image FlatWaveLogo;
        SizableFontLabel Title;
        SizableFontLabel AvailableChannels;
        public SWHomePageHeaderView() {
            InitView();

        }
        void InitView() {
            FlatWaveLogo = new Image() { VerticalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.AspectFit, Source = QuickPointBasePage.displayImage };
            Grid layoutGrid = new Grid() { VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 0, 0, 0) };
            layoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // Star widths of 0.4 and 0.6 split the width in proportion, so a 300-unit header gives
            // the logo 120 and the text stack 180.
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.4, GridUnitType.Star) });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.6, GridUnitType.Star) });
            StackLayout rightStack = new StackLayout() { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };


            Title = new SizableFontLabel()
            {
                Text = "Dalvotra " + QuickPointBasePage._displayName ,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSizeFactor = 1.35
            };

            // This is an ordinal, case-sensitive match on the literal, and _displayName must be
            // non-null here because Equals is called on it. When it matches, the title and the
            // logo are both replaced with generic ones.
            if (QuickPointBasePage._displayName.Equals("Display Name"))
            {
                Title.Text = "Dalvotra Antenna";
                // The resource id must match the embedded resource's manifest name exactly.
                FlatWaveLogo.Source = ImageSource.FromResource("Dalvotra.images.DalvotraGenericThumb.png");
            }


            AvailableChannels = new SizableFontLabel()
            {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center
            };
            rightStack.Children.Add(Title);
            rightStack.Children.Add(AvailableChannels);


            layoutGrid.Children.Add(FlatWaveLogo, 0, 0);

            layoutGrid.Children.Add(rightStack, 1, 0);
            Frame CheckFrame = new Frame() { HasShadow = false, Padding = 5, Margin = 0, CornerRadius = 5, Content = layoutGrid };
            Content = CheckFrame;
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);

        }
    }
}
