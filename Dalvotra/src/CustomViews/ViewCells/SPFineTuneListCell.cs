/*
 * Builds the fine-tune list row for one tower channel, along with a signal gauge view and a
 * channel detail grid. Each row binds its labels and logo image to the Tower in its
 * BindingContext. The signal value goes through an invisible label bound to "signal", because
 * SignalView exposes no bindable level, only UpdateSignal. That label's change handler parses its
 * text and pushes the number into the row's SignalLevelMeter. The tune button does nothing
 * locally; it broadcasts a FineTuneButtonTappedMessage carrying the row's Tower through
 * MessagingCenter to any subscriber.
 */
using System;
using System.ComponentModel;
using Dalvotra.Utility;
using Xamarin.Essentials;
using Xamarin.Forms;
using Dalvotra.Messages;
using Dalvotra.Models.TowerData;
using Dalvotra.CustomViews.Components;

namespace Dalvotra.CustomViews.ViewCells
{
    // Special ViewCell for Finetune pagw
    public class SPFineTuneListCell: ViewCell, INotifyPropertyChanged
    {
        /// <summary>
        /// Created in InitView and fed by FakeSignalLabel_PropertyChanged; it draws the gauge in
        /// column 1.
        /// </summary>
        SignalView signalView;
		Frame imageFrame;
    
        SizableFontLabel rfChannel = new SizableFontLabel
        {
            TextColor = DalvotraColors.DalvotraBlue(),
            HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
        };
        /// <summary>
        /// Relays the bound signal value without showing it: zero opacity and a near-zero column
        /// keep it out of sight, while its Text still tracks the binding.
        /// </summary>
        SizableFontLabel fakeSignalLabel = new SizableFontLabel
        {
                TextColor = DalvotraColors.DalvotraBlue(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };


        // Listener for when the signal level of the channel is changed.
        SignalLevel signalLevel;



        public SPFineTuneListCell()
        {
            InitView();
        }

        public void InitView()
        {
			ImageButton finetuneButton = new ImageButton
			{
                Source = ImageSource.FromResource("Dalvotra.images.Tune.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
                
			finetuneButton.Clicked += FinetuneButton_Clicked;

			SizableFontLabel vchannel = new SizableFontLabel {
			    TextColor = DalvotraColors.DalvotraBlue (),
                VerticalOptions = LayoutOptions.Center,
			    HorizontalOptions = LayoutOptions.Center
			};
           

            Image image = new Image ();

			SizableFontLabel callSign = new SizableFontLabel
			{
                TextColor = DalvotraColors.DalvotraBlue(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
			

            SizableFontLabel band = new SizableFontLabel
            {
                TextColor = DalvotraColors.DalvotraBlue(),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            signalLevel = new SignalLevel();

            vchannel.SetBinding (Label.TextProperty, "vchannel");
            rfChannel.SetBinding(Label.TextProperty, "channel");
            image.SetBinding (Image.SourceProperty, "networkImage");

            callSign.SetBinding (Label.TextProperty, "callsign");
            band.SetBinding (Label.TextProperty, "band");
            fakeSignalLabel.SetBinding(Label.TextProperty, "signal");

            // The handler is subscribed before Opacity is set, so that assignment already fires
            // it. With no BindingContext yet, Text is null and the handler returns early.
            // Label.PropertyChanged fires for any property of the label, so the handler may
            // re-apply the same value several times.
            fakeSignalLabel.PropertyChanged += FakeSignalLabel_PropertyChanged;
            fakeSignalLabel.Opacity = 0;

            signalLevel.PropertyChanged += SignalLevel_PropertyChanged1;

            // The meter starts at level 50 with isRssi true and isLarge false, and the first
            // parsed signal value replaces that level.
            signalView = new SignalView(50, true, false);

            // The six star columns sum to 1.001. On a 300-unit row the logo and tune button get
            // about 30 units each, the gauge 90, the channel 45, the call sign 105 and the hidden
            // label about 0.3.
            Grid cellGrid = new Grid
            {
                Margin = new Thickness (0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
                },

                ColumnDefinitions =
                {
                        new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) }, // Network logo
                        new ColumnDefinition { Width = new GridLength(.3, GridUnitType.Star) }, // Bars
                        new ColumnDefinition { Width = new GridLength(.15, GridUnitType.Star) }, // channel 
                        new ColumnDefinition { Width = new GridLength(.35, GridUnitType.Star) }, // callsign
                        new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) }, // Tune button
                        new ColumnDefinition { Width = new GridLength(.001, GridUnitType.Star) }, // Fake signal level label
                    }
            };
            

            cellGrid.Children.Add(image, 0, 0);
            cellGrid.Children.Add(signalView, 1, 0);
            cellGrid.Children.Add(rfChannel, 2, 0);
            cellGrid.Children.Add(callSign, 3, 0);
            cellGrid.Children.Add(finetuneButton, 4, 0);
            cellGrid.Children.Add(fakeSignalLabel, 5, 0);

            Frame finetuneChannelFrame = new Frame
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 10),
                CornerRadius = (float)5,
                BackgroundColor = Color.White,
                Content = cellGrid,
                HasShadow = false
            };
            View = finetuneChannelFrame;

        }

		void FinetuneButton_Clicked (object sender, EventArgs e)
		{
            // The button inherits the cell's BindingContext, so this is the tapped row's Tower.
            // The cast throws if the context is another type, while a null context passes the cast
            // and is filtered out below.
            Tower selectedTower = (Tower)(sender as ImageButton).BindingContext;
			if (selectedTower!=null) {
				// The message key is the type's full name string, so subscribers must register
				// under typeof(FineTuneButtonTappedMessage).ToString() to receive it.
				MessagingCenter.Send (new FineTuneButtonTappedMessage (selectedTower), typeof(FineTuneButtonTappedMessage).ToString ());
			}
		}
        void FakeSignalLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Text is null before the row has data; returning here keeps int.Parse from throwing
            // on null.
            if (fakeSignalLabel.Text == null) {
                return;
            }
            Console.WriteLine($"Fake Signal Label Changed to {fakeSignalLabel.Text}");
            // The bound value must be integer text: "42" becomes UpdateSignal(42). Non-numeric
            // text makes int.Parse throw inside this event handler.
            signalView.UpdateSignal(int.Parse(fakeSignalLabel.Text));
        }

        void SignalLevel_PropertyChanged1(object sender, PropertyChangedEventArgs e)
        {
        }

        void SignalLevel_OnSignalLevelSet(int level)
        {
            signalView = new SignalView(level, true, false);
        }

        /// <summary>
        /// Overriding without calling the base method keeps the cell's Tapped event from being
        /// raised.
        /// </summary>
        protected override void OnTapped()
        {
        }

    }

    /// <summary>
    /// Hosts one SignalLevelMeter in a single-cell grid with no margin, padding or spacing, so the
    /// meter fills the view. After construction, UpdateSignal is the only way to change its level.
    /// </summary>
    public class SignalView: ContentView
    {
        Components.SignalLevelMeter linearGauge;

        public SignalView(int signalLevel, bool isRssi, bool isLarge)
        {
            // This can be updated by a signal level calculated in viewmodel
            linearGauge = new Components.SignalLevelMeter(signalLevel, isRssi, isLarge);
            Grid signalGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 0, 0, 0), 
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            signalGrid.Children.Add(linearGauge, 0, 0);
            Content = signalGrid;

        }

        public void UpdateSignal(int signal)
        {
            linearGauge.UpdateLevel(signal);
        }
    }

    /// <summary>
    /// Lays seven caller-supplied labels out as three columns of value/caption pairs, split 25,
    /// 37.5 and 37.5 percent, plus a zero-width fourth column. Each value sits in row 0 or 2, with
    /// its caption directly below it in row 1 or 3.
    /// </summary>
    public class FineTuneChannelDetailGrid : ContentView
    {
        public FineTuneChannelDetailGrid(Label VC, Label RFC, Label callSign, Label band, Label dir, Label dist, Label sigWorkAround)
        {
            Grid CellGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 10, 0, 10),
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.375, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.375, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) }
                },
                RowSpacing = 0,
                ColumnSpacing = 0
            };


            CellGrid.Children.Add(new ChannelCellSecondaryLabelTop() { Text = "VC"}, 0, 1);
            CellGrid.Children.Add(VC, 0, 0);

            CellGrid.Children.Add(new ChannelCellSecondaryLabelBottom() { Text = "RF"}, 0, 3);
            CellGrid.Children.Add(RFC, 0, 2);

            CellGrid.Children.Add(new ChannelCellSecondaryLabelTop() { Text = "Call Sign"}, 1, 1);
            CellGrid.Children.Add(callSign, 1, 0);

            CellGrid.Children.Add(new ChannelCellSecondaryLabelBottom() { Text = "Band"}, 1, 3);
            CellGrid.Children.Add(band, 1, 2);

            CellGrid.Children.Add(new ChannelCellSecondaryLabelTop() { Text = "Direction"}, 2, 1);
            CellGrid.Children.Add(dir, 2, 0);

            CellGrid.Children.Add(new ChannelCellSecondaryLabelBottom() { Text = "Distance"}, 2, 3);
            CellGrid.Children.Add(dist, 2, 2);
            // This label shares cell (2, 3) with the Distance caption, so the two overlap.
            CellGrid.Children.Add(sigWorkAround, 2, 3);

            Content = CellGrid;
    }

    }
}
