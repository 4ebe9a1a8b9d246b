/*
 * Builds a channel list row with a framed network image and signal meter on the left and a
 * ChannelDetailGrid of channel fields on the right. Each label binds by name to a property of the
 * cell's BindingContext. The signal level arrives through a hidden label bound to "signal". That
 * label's change handler parses the text and pushes the number into the meter, so the meter
 * follows the bound data without being bindable itself.
 */
using System;
using System.ComponentModel;
using Dalvotra.CustomViews.Components;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Dalvotra.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace Dalvotra.CustomViews.ViewCells
{
	public class ChannelListCellAlt : ViewCell, INotifyPropertyChanged
	{
		/// <summary>
		/// Kept as a field so the signal handler can reach the meter after construction.
		/// </summary>
		NetworkImageSigalView iconView;
		Frame imageFrame;
		ChannelCellDetailLabelBottom fakeSignalLabel;
		SignalLevel signalLevel;
		public ChannelListCellAlt()
		{
			InitView();
		}

		public void InitView()
		{
			var vchannel = new ChannelCellDetailLabelTop
			{
				TextColor = DalvotraColors.DalvotraBlue(),
			};

			var channel = new ChannelCellDetailLabelBottom
			{
				TextColor = DalvotraColors.DalvotraBlue()
			};

			var networkImage = new Image();

			var callsign = new ChannelCellDetailLabelTop
			{
				TextColor = DalvotraColors.DalvotraBlue()
			};

			var band = new ChannelCellDetailLabelBottom
			{
				TextColor = DalvotraColors.DalvotraBlue()
			};

			var icon = new Image();

			var dir = new ChannelCellDetailLabelTop
			{
				TextColor = DalvotraColors.DalvotraBlue(),
				Text = "NE 45"
			};

			var distance = new ChannelCellDetailLabelBottom
			{
				TextColor = DalvotraColors.DalvotraBlue()
			};

			fakeSignalLabel = new ChannelCellDetailLabelBottom
			{
				TextColor = DalvotraColors.DalvotraBlue()
			};

			signalLevel = new SignalLevel();


			// Binding paths are plain strings resolved against whatever object becomes the
			// BindingContext. A misspelled or absent property leaves the label without text
			// instead of throwing.
			vchannel.SetBinding(Label.TextProperty, "vchannel");
			channel.SetBinding(Label.TextProperty, "channel");
			networkImage.SetBinding(Image.SourceProperty, "networkImage");
			callsign.SetBinding(Label.TextProperty, "callsign");
			band.SetBinding(Label.TextProperty, "band");
			distance.SetBinding(Label.TextProperty, "distance");
            fakeSignalLabel.SetBinding(Label.TextProperty, "signal");

			// PropertyChanged fires for every property of the label, including the Opacity set on
			// the next line, so the handler filters on Text and not on the property name.
			fakeSignalLabel.PropertyChanged += FakeSignalLabel_PropertyChanged;
			// Opacity 0 hides the label but keeps it in the layout and bound.
			fakeSignalLabel.Opacity = 0;
			signalLevel.PropertyChanged += SignalLevel_PropertyChanged1;
            //Channel detail
            var detail1 = new ChannelDetailGrid(vchannel, channel, callsign, band, dir, distance, fakeSignalLabel);

			// Columns split 0.3 to 0.7, so a 300-unit-wide row gives the image and meter 90 units
			// and the details 210.
			var grid = new Grid
			{ Margin =  new Thickness(2, 2, 2, 2),
				RowDefinitions =
				{
					new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}, // row 0

                }, ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) },
					new ColumnDefinition {Width = new GridLength(0.7, GridUnitType.Star)}

                }
			};

			imageFrame = new Frame() { HasShadow = true };
			imageFrame.Margin = new Thickness(10, 0, 10, 5);
            imageFrame.CornerRadius = 5;

			imageFrame.Content = networkImage;
			// 15 is the meter's starting level until bound signal text replaces it.
			iconView = new NetworkImageSigalView(imageFrame, 15);
			grid.Children.Add(iconView, 0, 0);
			grid.Children.Add(detail1, 1, 0);

			// The 10-unit bottom margin spaces consecutive rows in the list.
			var cellFrame = new Frame
			{
				BorderColor = Color.LightSlateGray,
				Padding = new Thickness(0, 0, 0, 0),
				Margin = new Thickness(0, 0, 0, 10),
				CornerRadius = 5,
				HasShadow = false,
				BackgroundColor = Color.White,
				Content = grid
			};

			View = cellFrame;
        }

		/// <summary>
		/// Because any property change triggers this handler, the same level can be sent more than
		/// once. For example, text "3" calls UpdateSignal(3). int.Parse throws FormatException for
		/// text that is not a whole number, such as "4.5".
		/// </summary>
		private void FakeSignalLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(fakeSignalLabel.Text != null)
			{
				Console.WriteLine("Fake Signal Label Changed to " + fakeSignalLabel.Text);
				iconView.UpdateSignal(int.Parse(fakeSignalLabel.Text));
			}
		}

		private void SignalLevel_PropertyChanged1(object sender, PropertyChangedEventArgs e)
		{
		}

		private void SignalLevel_OnSignalLevelSet(int level)
		{
            iconView = new NetworkImageSigalView(imageFrame, level);
		}

		protected override void OnTapped()
		{
			
		}
	}
}
