/*
 * Builds a list cell whose view is a white bordered card split 30/70 between a framed, bound
 * network image wrapped in a NetworkImageSigalView and a ChannelDetailGridAlt holding channel,
 * distance and call sign labels plus an image tune button. Labels bind to the row item's vchannel,
 * callsign, band, distance and signal properties. The signal value reaches the icon indirectly: a
 * transparent label bound to signal raises PropertyChanged, and its handler parses the text and
 * passes the number to the icon view's UpdateSignal. Pressing the button raises the cell's own
 * Tapped event.
 */
using System;
using System.ComponentModel;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ViewCells
{
    public class SWQuickPointListCell : ViewCell, INotifyPropertyChanged
    {
        /// <summary>
        /// Wraps imageFrame and receives each parsed signal value through UpdateSignal.
        /// </summary>
        NetworkImageSigalView iconView;
        Frame imageFrame;
        SignalLevel signalLevel;
        /// <summary>
        /// Kept invisible (Opacity 0) and used as a carrier that turns the bound signal text into
        /// calls on the icon view.
        /// </summary>
        ChannelCellDetailLabelBottom fakeSignalLabel;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            Console.WriteLine("Property Changed " + propertyName);
        }

        public SWQuickPointListCell()
        {
            InitView();
        }

        public void InitView()
        {
            ChannelCellDetailLabelBottomAlt label_channel = new ChannelCellDetailLabelBottomAlt { TextColor = DalvotraColors.DalvotraBlue() };
            // Bindings resolve against the cell's BindingContext, so text appears only once a row
            // item is assigned to the cell.
            label_channel.SetBinding(Label.TextProperty, "vchannel");

            ChannelCellDetailLabelBottomAlt label_distance = new ChannelCellDetailLabelBottomAlt { TextColor = DalvotraColors.DalvotraBlue() };

            ChannelCellDetailLabelTop label_callsign = new ChannelCellDetailLabelTop { TextColor = DalvotraColors.DalvotraBlue() };
            label_callsign.SetBinding(Label.TextProperty, "callsign");

            ChannelCellDetailLabelBottomAlt label_band = new ChannelCellDetailLabelBottomAlt { TextColor = DalvotraColors.DalvotraBlue() };
            label_band.SetBinding(Label.TextProperty, "band");

            Image image = new Xamarin.Forms.Image();
            image.SetBinding(Image.SourceProperty, "networkImage");

            // Fixed text, not bound, so every row gets the same value here.
            ChannelCellDetailLabelTopAlt label_freq = new ChannelCellDetailLabelTopAlt { TextColor = DalvotraColors.DalvotraBlue(), Text = "NE 45"};

            ChannelCellDetailLabelBottomAlt label_direction = new ChannelCellDetailLabelBottomAlt { TextColor = DalvotraColors.DalvotraBlue() };

            // The "distance" value goes into label_distance, which the grid places as RFC;
            // label_direction is received as "dist" and is not placed.
            label_distance.SetBinding(Label.TextProperty, "distance");


            fakeSignalLabel = new ChannelCellDetailLabelBottom { TextColor = DalvotraColors.DalvotraBlue() };
            fakeSignalLabel.SetBinding(Label.TextProperty, "signal");
            // Subscribed before Opacity is set, so the next line already fires the handler; it
            // returns early because Text is still null until a binding context supplies signal.
            fakeSignalLabel.PropertyChanged += FakeSignalLabel_PropertyChanged;

            // Opacity 0 hides the label but keeps it in the layout, so its binding and change
            // events keep working.
            fakeSignalLabel.Opacity = 0;
            signalLevel = new SignalLevel();
            signalLevel.PropertyChanged += SignalLevel_PropertyChanged1;

            ImageButton button = new ImageButton()
            {
                Source = ImageSource.FromResource("Dalvotra.images.FineText.png")
            };

            // Arguments are positional against VC, RFC, callSign, band, dir, dist, sigWorkAround,
            // tuneButton, so label_freq arrives as dir and fakeSignalLabel as sigWorkAround;
            // reordering them moves labels in the grid.
            ChannelDetailGridAlt tuneSignal = new ChannelDetailGridAlt(
                label_channel,
                label_distance,
                label_callsign,
                label_band,
                label_freq,
                label_direction,
                fakeSignalLabel,
                button
            );

            // Forwards button presses to OnTapped, which raises the cell's Tapped event, so a
            // button press counts as a tap on the cell.
            button.Clicked += Button_Clicked;
            button.BackgroundColor = Color.Transparent;

            // Star widths 0.3 and 0.7 split the width proportionally: on a 300-unit-wide grid the
            // icon column gets 90 and the details 210.
            Grid grid = new Grid
            {
                Margin = new Thickness(2.0, 2.0, 2.0, 2.0),
                RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star)}
                        },
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star)}

                        },
            };


            // Rounds and shadows the bound image; the margins leave 10 units on each side and 5
            // below.
            imageFrame = new Frame()
            {

               HasShadow = true,
                Margin = new Thickness(10.0, 0.0, 10.0, 5.0),
                CornerRadius = 5,
                Content = image,
                
            };

            iconView = new NetworkImageSigalView(imageFrame, 15);



            grid.Children.Add(iconView, 0, 0);
            grid.Children.Add(tuneSignal, 1, 0);

            // The -5 left and right margins let the card extend 5 units past each side of the
            // cell, and the bottom margin of 10 separates consecutive cards.
            Frame infoCell = new Frame
            {
                BorderColor = Color.LightSlateGray,
                HasShadow = false,
                Padding = new Thickness(5.0, 0.0, 5.0, 0.0),
                Margin = new Thickness(-5.0, 0.0, -5.0, 10.0),
                CornerRadius = 5,
                BackgroundColor = Color.White,
                Content = grid,
            };

            base.View = infoCell;
        }




        void Button_Clicked(object sender, EventArgs e)
        {
            OnTapped();
        }

        /// <summary>
        /// Runs for any property change on the label, including layout properties such as Width and
        /// Height, so UpdateSignal can be called several times with the same value.
        /// </summary>
        void FakeSignalLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (fakeSignalLabel.Text == null) return;
            Console.WriteLine("Fake Signal Label Changed to " + fakeSignalLabel.Text);
            // The signal text must be integer text: Int32.Parse throws FormatException on text
            // such as "abc" or "-70dBm" and OverflowException outside the int range.
            iconView.UpdateSignal(Int32.Parse(fakeSignalLabel.Text));

        }


        void SignalLevel_PropertyChanged1(object sender, PropertyChangedEventArgs e)
        {
        }

        void SignalLevel_OnSignalLevelSet(int level)
        {

            iconView = new NetworkImageSigalView(imageFrame, level);
        }



        protected override void OnTapped()
        {
            base.OnTapped();
        }
    }






    /// <summary>
    /// Places the detail labels in four equal-height rows; columns split 0.25/0.375/0.375/0, so on
    /// a 200-unit width they get 50, 75, 75 and 0, leaving the fourth column zero-width.
    /// </summary>
    public class ChannelDetailGridAlt : ContentView
    {
        public ChannelDetailGridAlt(Label VC, Label RFC, Label callSign, Label band, Label dir, Label dist, Label sigWorkAround, ImageButton tuneButton)
        {
            Grid grid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 0, 0, 0),
                RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                        },
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(0.375, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.375, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(0.0, GridUnitType.Star)}
                        },
                RowSpacing = 0,
                ColumnSpacing = 0

            };

            // Row 0 holds values and row 1 holds their captions underneath.
            grid.Children.Add(new ChannelCellSecondaryLabelTopAlt { Text = "Channels" }, 0, 1);
            grid.Children.Add(VC, 0, 0);

            ChannelCellSecondaryLabelTopAlt modeLabel = new ChannelCellSecondaryLabelTopAlt { Text = "" };
            grid.Children.Add(modeLabel, 0, 3);
            // The empty label spans columns 0 to 2 of the bottom row, the same row where
            // sigWorkAround is placed in column 2, so the two overlap.
            Grid.SetColumnSpan(modeLabel, 3);




            grid.Children.Add(RFC, 0, 2);
            // The distance label spans columns 0 to 2 of row 2, using the full visible width.
            Grid.SetColumnSpan(RFC, 3);

            grid.Children.Add(new ChannelCellSecondaryLabelTop { Text = "Call Sign" }, 1, 1);
            grid.Children.Add(callSign, 1, 0);
            grid.Children.Add(new ChannelCellSecondaryLabelBottom { Text = "" }, 1, 3);

	    grid.Children.Add(tuneButton, 2, 0);
	    // The button covers rows 0 and 1 of column 2, beside the call sign and its caption.
	    Grid.SetRowSpan(tuneButton, 2);


            grid.Children.Add(sigWorkAround, 2, 3);

            Content = grid;
        }
    }

    public class ChannelCellDetailLabelTopAlt : SizableFontLabel
    {
        public ChannelCellDetailLabelTopAlt()
        {
            HorizontalOptions = LayoutOptions.StartAndExpand;
            HorizontalTextAlignment = TextAlignment.Start;
            // Top variants anchor to the top of their cell and Bottom variants to the bottom, so a
            // value and a caption sharing a row edge stay apart.
            VerticalOptions = LayoutOptions.StartAndExpand;

            // Value labels use factor 1.35 against 0.75 for the secondary caption labels, so
            // values are scaled larger than captions.
            FontSizeFactor = 1.35;
        }
    }

    public class ChannelCellDetailLabelBottomAlt : SizableFontLabel
    {
        public ChannelCellDetailLabelBottomAlt()
        {
            HorizontalOptions = LayoutOptions.StartAndExpand;
            HorizontalTextAlignment = TextAlignment.Start;
            VerticalOptions = LayoutOptions.EndAndExpand;

            FontSizeFactor = 1.35;
        }
    }

    public class ChannelCellSecondaryLabelTopAlt : SizableFontLabel
    {
        public ChannelCellSecondaryLabelTopAlt()
        {
            // The -5 bottom margin lets the content below sit 5 units closer to the caption.
            Margin = new Thickness(0, 0, 0, -5);
            NamedFontSize = NamedSize.Default;
            FontSizeFactor = 0.75;
            HorizontalOptions = LayoutOptions.Start;
            HorizontalTextAlignment = TextAlignment.Start;
            VerticalOptions = LayoutOptions.Start;
        }
    }

    public class ChannelCellSecondaryLabelBottomAlt : SizableFontLabel
    {
        public ChannelCellSecondaryLabelBottomAlt()
        {
            Margin = new Thickness(0, 0, 0, -5);

            NamedFontSize = NamedSize.Default;
            FontSizeFactor = 0.75;

            HorizontalOptions = LayoutOptions.Start;
            HorizontalTextAlignment = TextAlignment.Start;
            VerticalOptions = LayoutOptions.CenterAndExpand;
        }
    }
}
