/*
 * Shows a text label beside a switch in a one-row grid. Callers read or set the switch through
 * this view without reaching the Switch control itself.
 */
using Xamarin.Forms;

namespace Dalvotra.CustomViews.Components
{
    public class LabelSwitch : ContentView
    {
        Switch userSwitch;

       
        public LabelSwitch(string switchTitle)
        {
            Label userLabel = new Label
            {
                Text = switchTitle
            };

            userLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
           

            userSwitch = new Switch

            {
               
            };

            userSwitch.HorizontalOptions = LayoutOptions.End;

                // The label column gets 70 percent of the width and the switch column 30 percent.
                // The switch sits at the end of its column, so it lines up on the right edge.
                var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(.7, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(.3, GridUnitType.Star)}
                }
            };


            grid.Children.Add(userLabel, 0, 0);
            grid.Children.Add(userSwitch, 1, 0);


            userSwitch.VerticalOptions = LayoutOptions.Center;


            Content = grid;
        }

        /// <summary>
        /// Returns the current toggle state. setState writes the same property, so the value set
        /// there is what IsOn reads back until the user toggles the switch.
        /// </summary>
        public bool IsOn()
        {
            return userSwitch.IsToggled;
        }

        public void setState(bool state)
        {
            userSwitch.IsToggled = state;
        }
    }
}
