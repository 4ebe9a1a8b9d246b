/*
 * Presents a titled picker as a labeled row and reports user selections through the
 * OnSelectedItemWithIndex event as a plain index into pickerItems. Callers subscribe to the event
 * and map the index back to their own list. The picker keeps the list it was given as its
 * ItemsSource.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Picker = Xamarin.Forms.Picker;

namespace Dalvotra.CustomViews.ViewCells
{
    public delegate void SelectedItemWithIndex(int index);
    public class PickerViewCell : ContentView
    {
        public event SelectedItemWithIndex OnSelectedItemWithIndex;
        public PickerViewCell(string cellTitle, List<string> pickerItems, int currentSelection)
        {

            var pickerLabel = new Label
            {
                Text = cellTitle,
                Margin = new Thickness(10, 0, 0, 0)
            };

            var picker = new Picker
            {
                Title = cellTitle,
                ItemsSource = pickerItems
            };
            // This is set before the handler is attached below, so the starting selection does not
            // raise OnSelectedItemWithIndex; only later changes do.
            picker.SelectedIndex = currentSelection;

            picker.SelectedIndexChanged += (sender, e) =>
            {
                var pickerSender = (Picker)sender;
                // The null-conditional call makes a change with no subscribers do nothing.
                OnSelectedItemWithIndex?.Invoke(pickerSender.SelectedIndex);
            };

            // On iOS the selection is applied when the picker is dismissed and not while the wheel
            // scrolls, so the event fires once per choice instead of once for each item passed
            // over.
            picker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);

            pickerLabel.VerticalOptions = LayoutOptions.Center;
            picker.VerticalOptions = LayoutOptions.Center;
            pickerLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            picker.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Columns .4 and .6 mean a 300-unit row gives the label 120 units and the picker 180.
            var grid = new Grid
            {
                Margin = new Thickness(2,2,2,2),
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}, // row 0

                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(.4, GridUnitType.Star) },
                    new ColumnDefinition {Width = new GridLength(.6, GridUnitType.Star)}

                }
            };
            grid.Children.Add(pickerLabel, 0, 0);
            grid.Children.Add(picker, 1, 0);
            Content = grid;
        }
    }
}
