using System;
using System.Collections.ObjectModel;
using Dalvotra.CustomViews.Components;
using Dalvotra.Models.TowerData;
using Dalvotra.Utility;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.HeaderViews
{
    /// <summary>
    /// Header for the SLM Pro home page: meter picture on the left; title, found-channel count and
    /// scan button stacked and centred on the right. The page starts a channel scan from the
    /// button and reports the towers found through UpdateChannelData.
    /// </summary>
    public class SPHomePageHeaderView : ContentView
    {
        /// <summary>
        /// Raised on every press of the scan button.
        /// </summary>
        public event ScanButtonPressed OnScanButtonPressed;

        Image SLMProImage;
        SizableFontLabel Title;
        SizableFontLabel AvailableChannels;
        Button ScanButton;

        public SPHomePageHeaderView()
        {
            InitView();
        }

        void InitView()
        {
            SLMProImage = new Image() { VerticalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.AspectFit, Source = ImageSource.FromResource("Dalvotra.images.SLMProButton.png") };
            Grid layoutGrid = new Grid() { VerticalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0, 0, 0, 0) };
            layoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // The picture gets 40% of the width and the text 60%, as on the SmartWave header.
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.4, GridUnitType.Star) });
            layoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.6, GridUnitType.Star) });
            StackLayout rightStack = new StackLayout() { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };

            Title = new SizableFontLabel()
            {
                Text = "Dalvotra SLM Pro",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSizeFactor = 1.35
            };

            // Empty until the first scan has been reported.
            AvailableChannels = new SizableFontLabel()
            {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center
            };

            ScanButton = new Button()
            {
                Text = "Scan",
                TextColor = Color.White,
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.Center
            };
            ScanButton.Clicked += (sender, e) => OnScanButtonPressed?.Invoke();

            rightStack.Children.Add(Title);
            rightStack.Children.Add(AvailableChannels);
            rightStack.Children.Add(ScanButton);

            layoutGrid.Children.Add(SLMProImage, 0, 0);
            layoutGrid.Children.Add(rightStack, 1, 0);
            Frame CheckFrame = new Frame() { HasShadow = false, Padding = 5, Margin = 0, CornerRadius = 5, Content = layoutGrid };
            Content = CheckFrame;
        }

        /// <summary>
        /// Shows how many known towers the last scan found, e.g. "3 Channels Available".
        /// </summary>
        public void UpdateChannelData(ObservableCollection<Tower> towers)
        {
            AvailableChannels.Text = String.Format("{0} {1} Available", towers.Count, towers.Count == 1 ? "Channel" : "Channels");
        }
    }
}
