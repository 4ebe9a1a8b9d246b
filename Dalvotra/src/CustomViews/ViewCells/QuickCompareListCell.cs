/*
 * Builds the Xamarin.Forms cells for two kinds of list. One is a quick-compare row: a location
 * label above a horizontal carousel of channel images. The other is a settings list, with its item
 * rows and group headers. Each cell fills its visible parts only through name-based bindings, so
 * it reads its values from whatever object the list assigns as its BindingContext.
 * QuickCompareLocationData supplies LocationDetails and Images, each ChannelCarouselItem supplies
 * source, and SettingData and SettingGroup supply SettingName, Setting and HeaderTitle. The cells
 * keep no per-row state, so renaming a property on those data classes leaves the matching label or
 * image blank instead of failing.
 */
using System;
using System.Collections.ObjectModel;
using Syncfusion.SfCarousel.XForms;
using Dalvotra.CustomViews.Components;
using Dalvotra.Models;
using Dalvotra.Utility;
using Dalvotra.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.ViewCells
{
    /// <summary>
    /// Layout is built once in the constructor; per-row content arrives only through the two
    /// bindings, resolved against the row's BindingContext.
    /// </summary>
    public class QuickCompareListCell : ViewCell
    {
        // Datasource properties
        public static SPQuickCompareViewModel viewModel;

        public QuickCompareListCell()
        {

            // Sets up the labels to display for the locations of the network SPs.
            SizableFontLabel locationLabel = new SizableFontLabel
            {
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSizeFactor = 1.1,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // The path is resolved against the row's BindingContext, which must expose
            // LocationDetails as QuickCompareLocationData does.
            locationLabel.SetBinding(Label.TextProperty, new Binding("LocationDetails"));

            const int rowNum = 0;
            const int colNum = 0;

            // The two star rows split the cell height 0.2 : 0.8, so a 100-unit-tall cell gives the
            // label 20 and the carousel 80. The label's End vertical alignment seats its text just
            // above the carousel.
            Grid locationGrid = new Grid
            {
                Margin = new Thickness(0, 10, 0, 10),
                Padding = new Thickness(0),
                BackgroundColor=Color.WhiteSmoke,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.8, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
            };
            SummaryChannelCarousel summaryChannelCarousel = new SummaryChannelCarousel();
            // The carousel's DataSource follows the row's Images collection, and each item in it
            // is drawn by ChannelCarouselTemplate.
            summaryChannelCarousel.channelCarousel.SetBinding(SfCarousel.DataSourceProperty, new Binding("Images"));
            // Children.Add takes (view, column, row), so the label lands in row 0 and the carousel
            // in row 1 of the single column.
            locationGrid.Children.Add(locationLabel,colNum,rowNum);
            locationGrid.Children.Add(summaryChannelCarousel,colNum,rowNum + 1);
            View = locationGrid;


        }

    }

    public class QuickCompareLocationData
    {
        // String for the SP's location
        public string LocationDetails { get; set; }
        // Collection of ChannelCarouselItem (an image and label)
        public ObservableCollection<ChannelCarouselItem> Images { get; set; }
       
    }


    // Stores information for the Channel image + label in the carousel.
    public class ChannelCarouselItem
    {
        /// <summary>
        /// ChannelCarouselTemplate binds to this lower-case name, so renaming it breaks the image
        /// binding.
        /// </summary>
        public ImageSource source { get; set; }
    }


    /// <summary>
    /// Wraps an SfCarousel and exposes it as a public field, so the owning cell can bind its
    /// DataSource from outside.
    /// </summary>
    public class SummaryChannelCarousel : ContentView
    {
        public SfCarousel channelCarousel;
        private ObservableCollection<ChannelCarouselItem> carouselItems;

        public SummaryChannelCarousel()
        {

            BackgroundColor = Color.Transparent;

         
            // Linear mode with 25 units between items; every item gets its own
            // ChannelCarouselTemplate instance.
            channelCarousel = new SfCarousel
            {
                ItemSpacing = 25,
                ViewMode = ViewMode.Linear,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ItemTemplate = new DataTemplate(typeof(ChannelCarouselTemplate)),
            };

            Grid SpCarouselGrid = new Grid()
            {
                Margin = new Thickness(10, 0, 10, 10),
                Padding = new Thickness(0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            // Each item is 75 by 75. The template's 5-unit frame padding leaves a 65 by 65 area
            // for the aspect-fit image.
            channelCarousel.ItemHeight = 75;
            channelCarousel.ItemWidth = 75;
            channelCarousel.ItemsSource = carouselItems;



            SpCarouselGrid.Children.Add(channelCarousel, 0, 0);
            this.Content = channelCarousel;

        }
       
    }



    // Cell template for the SPs themselves, with the channel image and label.

    public class ChannelCarouselTemplate : ContentView
    {
        public ChannelCarouselTemplate()
        {
            Image CarouselImage = new Image()
            {
                Aspect = Aspect.AspectFit,
            };
            // Each template instance gets the carousel item it renders as its binding context, so
            // this reads ChannelCarouselItem.source.
            CarouselImage.SetBinding(Image.SourceProperty, new Binding("source"));


            Frame channelFrame = new Frame
            {
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(5),
                HasShadow = false,
                Content = CarouselImage
            };

            Content = channelFrame;
        }
    }

    // Settings View Cell for each setting item of a ListView Group
    public class SettingsViewCell : ViewCell
    {
        public SettingsViewCell()
        {

            // The setting name sits on the top row in the brand blue and the value below it in
            // gray. Both are bound to SettingData properties.
            SizableFontLabel settingName = new SizableFontLabel
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = DalvotraColors.DalvotraBlue(),
                FontSizeFactor = 1.1
        };

            SizableFontLabel setting = new SizableFontLabel
            {
                FontAttributes = FontAttributes.None,
                TextColor = Color.Gray,
                FontSizeFactor = 1.1

            };
            Grid settingItemGrid;

            //Set up binding for labels
            settingName.SetBinding(Label.TextProperty, new Binding("SettingName"));
            setting.SetBinding(Label.TextProperty, new Binding("Setting"));

            setting.HorizontalTextAlignment = TextAlignment.Start;
            setting.VerticalOptions = LayoutOptions.Center;

            settingName.HorizontalTextAlignment = TextAlignment.Start;
            settingName.VerticalOptions = LayoutOptions.Center;



            // The two equal star rows give each label half the cell height. The margins of 20 and
            // 30 place the value 10 units to the right of the name.
            settingItemGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            settingName.Margin = new Thickness(20, 0, 0, 0);
            setting.Margin = new Thickness(30, 0, 0, 0);

            settingItemGrid.Children.Add(settingName, 0, 0);
            settingItemGrid.Children.Add(setting, 0, 1);

            this.View = settingItemGrid;
        }

    }

    // Settings View Cell for Header title of each ListView Group
    public class SettingsHeaderViewCell : ViewCell
    {
        public SettingsHeaderViewCell()
        {
            SizableFontLabel headerTitle;
            // iOS and Android build the same bold black label at a FontSizeFactor of 1.5. Any
            // other platform leaves FontSizeFactor at SizableFontLabel's own default.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    headerTitle = new SizableFontLabel
                    {
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.Black,
                        FontSizeFactor = 1.5
                    };
                    break;
                case Device.Android:
                    headerTitle = new SizableFontLabel
                    {
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.Black,
                        FontSizeFactor = 1.5
                    };
                    break;
                default:
                    headerTitle = new SizableFontLabel
                    {
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.Black
                    };
                    break;
            }

            //Set up binding for labels
            headerTitle.SetBinding(Label.TextProperty, new Binding("HeaderTitle"));
            headerTitle.HorizontalOptions = LayoutOptions.StartAndExpand;
            headerTitle.VerticalOptions = LayoutOptions.Center;


            // The frame fills the row width with a 10-unit left padding and no shadow, while
            // StartAndExpand keeps the title at its left edge.
            Frame headerLabelFrame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(10, 0, 0, 0),
                Content = headerTitle,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            this.View = headerLabelFrame;
        }

    }
}
