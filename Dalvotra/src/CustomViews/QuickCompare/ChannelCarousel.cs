/*
 * Shows the networks found by a scan as a linear carousel of image tiles, with a bold heading
 * above them. The constructor lays out an empty carousel bound to an observable collection, under
 * a placeholder heading. Set turns each tower of a result into a framed image tile and appends it
 * to that collection, so the carousel updates through the binding. It then rewrites the heading
 * with the number of towers.
 */
using System;
using System.Collections.ObjectModel;
using Syncfusion.SfCarousel.XForms;
using Dalvotra.CustomViews.Components;
using Dalvotra.Models.QuickCompare;
using Dalvotra.Models.TowerData;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.QuickCompare {
    public class ChannelCarousel : ContentView {
        SfCarousel channelCarousel;
        /// <summary>
        /// Assigned as the carousel's ItemsSource, so adding items here is all that is needed for
        /// new tiles to appear.
        /// </summary>
        ObservableCollection<SfCarouselItem> carouselItems;
        Label channelCountLabel;

        public ChannelCarousel ()
        {
            BackgroundColor = Color.Transparent;

            channelCarousel = new SfCarousel();
            channelCarousel.ItemSpacing = 10;
            channelCarousel.ViewMode = ViewMode.Linear;
            channelCarousel.VerticalOptions = LayoutOptions.CenterAndExpand;
            carouselItems = new ObservableCollection<SfCarouselItem>();

            
            // Row 0 (0.4 of the height) holds the heading, and row 1 (0.6) holds the carousel.
            Grid container = new Grid {
                Margin = new Thickness(10,0,10,10),
                Padding = new Thickness(0),
                RowSpacing = 0,
                RowDefinitions = {
                    new RowDefinition {Height = new GridLength(0.4, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.6, GridUnitType.Star)},
                },
                ColumnDefinitions = {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                }
            };

            // Basic Configured Carousel
            channelCarousel.ItemHeight = 100;
            channelCarousel.ItemWidth = 100;
            channelCarousel.ItemsSource = carouselItems;


            channelCountLabel = new SizableFontLabel {
                Text = "Select Start Scan",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                FontSize = 25,
                TextColor = Color.Black
            };
            container.Children.Add(channelCarousel, 0,1);
            container.Children.Add(channelCountLabel, 0,0);

            this.Content = container;
        }

        /// <summary>
        /// Tiles are appended without clearing the old ones, while the heading shows only the
        /// latest count. For example, a result with 3 towers followed by one with 2 leaves 5 tiles
        /// under "2 Channels".
        /// </summary>
        public void Set(QuickCompareResult result)
        {
            foreach(Tower tower in result.towers) {
                Image channelImage = new Image{
                    Source = tower.networkImage,
                    Aspect = Aspect.AspectFit
                };

                Frame channelFrame = new Frame {
                    Content = channelImage,
                    HasShadow = false,
                    Margin = new Thickness(0),
                    Padding = new Thickness(5)
                };
                SfCarouselItem carouselItem = new SfCarouselItem{
                    ItemContent = channelFrame
                };
                carouselItems.Add(carouselItem);
            }
            channelCountLabel.Text = String.Format("{0} Channels", result.towers.Count);

        }
    }
}
