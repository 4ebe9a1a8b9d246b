/*
 * Shows a device row as a white card with the bound WgDeviceName above WgMacAddress on the left
 * and the WgDeviceIcon image on the right, spanning both rows. Each label's font size follows its
 * laid-out height, full height for the name and 70% for the address. The sizing is applied in
 * OnAppearing when both heights are known, or deferred to the first SizeChanged at which both are
 * positive.
 */
using Xamarin.Forms;

using Image = Xamarin.Forms.Image;
using Dalvotra;
using Dalvotra.Utility;


namespace Dalvotra.CustomViews.ViewCells
{
    public class WGBTDeviceCell : ViewCell
    {
        /// <summary>
        /// Kept as fields so OnAppearing and OnLabelSizeChanged can read the laid-out heights.
        /// </summary>
        Label wgDeviceName;
        Label wgDeviceId;
        public WGBTDeviceCell()
        {
            Image WgDeviceIcon = new Image();
            WgDeviceIcon.SetBinding(Image.SourceProperty, "WgDeviceIcon");

            wgDeviceName = new Label();
            wgDeviceName.SetBinding(Label.TextProperty, "WgDeviceName");

            wgDeviceId = new Label();
            wgDeviceId.SetBinding(Label.TextProperty, "WgMacAddress");


            // Rows split 0.6/0.4 and columns 0.7/0.3; in a 100-unit-tall cell the name row gets 60
            // and the address row 40.
            Grid grid = new Grid
            {
                RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(0.6, GridUnitType.Star)},
                            new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star) }
                        },
                ColumnDefinitions =
                        {
                             new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star)},
                             new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) }
                        }
            };

            WgDeviceIcon.Margin = new Thickness(0, 5, 0, 5);
            WgDeviceIcon.HorizontalOptions = LayoutOptions.FillAndExpand;
            WgDeviceIcon.VerticalOptions = LayoutOptions.FillAndExpand;

            // The address is indented 25 against 15 for the name, so it sits slightly inside the
            // name.
            wgDeviceId.Margin = new Thickness(25, 0, 0, 0);
            wgDeviceId.TextColor = DalvotraColors.DalvotraGray();
            wgDeviceId.HorizontalOptions = LayoutOptions.FillAndExpand;
            wgDeviceId.VerticalOptions = LayoutOptions.StartAndExpand;

            wgDeviceName.Margin = new Thickness(15, 0, 0, 0);
            wgDeviceName.HorizontalOptions = LayoutOptions.FillAndExpand;
            wgDeviceName.VerticalOptions = LayoutOptions.EndAndExpand;
            wgDeviceName.TextColor = DalvotraColors.DalvotraBlue();

            grid.Children.Add(WgDeviceIcon, 1, 0);
            Grid.SetRowSpan(WgDeviceIcon, 2);
            grid.Children.Add(wgDeviceName, 0, 0);
            grid.Children.Add(wgDeviceId, 0, 1);

            Frame cardFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0.0, 0, 0.0, 0.0),
                Margin = new Thickness(0, 0, 0, 10),
                CornerRadius = 5,
                BackgroundColor = Color.White,
                Content = grid,
            };

            View = cardFrame;

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Before layout Height is -1, which would set a negative font size, so sizing waits
            // for the labels' first measurement when the cell has not been laid out yet.
            if (wgDeviceName.Height > 0 && wgDeviceId.Height > 0)
            {
                wgDeviceName.FontSize = wgDeviceName.Height;
                // Example: heights of 24 and 16 give font sizes of 24 and 11.2.
                wgDeviceId.FontSize = wgDeviceId.Height * .7;
            }
            else
            {
                // Removing before adding keeps at most one subscription per label when OnAppearing
                // runs again for the same cell; removing a handler that is not attached does
                // nothing.
                wgDeviceName.SizeChanged -= OnLabelSizeChanged;
                wgDeviceId.SizeChanged -= OnLabelSizeChanged;
                wgDeviceName.SizeChanged += OnLabelSizeChanged;
                wgDeviceId.SizeChanged += OnLabelSizeChanged;
            }

        }

        private void OnLabelSizeChanged(object sender, System.EventArgs e)
        {
            // Each label raises SizeChanged separately, so sizing waits until both have a positive
            // height instead of using one label's measurement alone.
            if (wgDeviceName.Height <= 0 || wgDeviceId.Height <= 0)
                return;
            // Unsubscribing before changing FontSize stops the resize that the new font causes
            // from re-entering and scaling again from the new height.
            wgDeviceName.SizeChanged -= OnLabelSizeChanged;
            wgDeviceId.SizeChanged -= OnLabelSizeChanged;
            wgDeviceName.FontSize = wgDeviceName.Height;
            wgDeviceId.FontSize = wgDeviceId.Height * .7;
        }



    }
}
