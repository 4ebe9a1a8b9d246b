/*
 * Builds a white, shadowed card listing four distance bands, each a coloured square beside a
 * mileage label. Colours come from LegendColors in order. Labels start at 25 miles and step by 15,
 * giving 25, 40, 55 and 70 mi. These match in colour and size the four circles SPMapView draws
 * around its centre.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.MapViews.Legends
{
    public class DistanceLegend : ContentView
    {
        List<BoxView> colorBoxes = new List<BoxView>();
        List<Label> labels = new List<Label>();

        /// <summary>
        /// The loop indexes this array from 0 to 3, so it must keep at least four colours; index i
        /// colours row i.
        /// </summary>
        public static readonly Color[] LegendColors = { Color.Blue, Color.LightBlue, Color.Green, Color.Yellow };
        public DistanceLegend()
        {
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(.35, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(.65, GridUnitType.Star)}
                }
            };
            // Each pass adds 15 after labelling, so rows read 25, 40, 55, 70; changing the start
            // or step breaks the match with SPMapView's circle radii.
            int miles = 25;
            for (int i = 0; i < 4; i++)
            {
                var colorBox = new BoxView
                {
                    Color = LegendColors[i],
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(2)
                };
                // Children.Add(view, column, row) puts the box in the narrow 35% column of row i
                // and, below, its label in the 65% column beside it.
                grid.Children.Add(colorBox, 0, i);


                var label = new Label
                {
                    Text = miles + " mi",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };
                grid.Children.Add(label, 1, i);
                miles += 15;
            }

            Frame frame = new Frame
            {
                Padding = new Thickness(5),
                Margin = new Thickness(0),
                HasShadow = true,
                CornerRadius = 5,
                Content = grid
            };

            this.Content = frame;


        }
    }
}
