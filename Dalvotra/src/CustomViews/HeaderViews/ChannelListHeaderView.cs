/*
 * Shows a channel-list header card: a title, a channel-count line, an antenna-status line and a
 * thin blue rule, with a "Continuous Scan" caption above a progress meter, all in one column.
 * Callers push state in through public methods. UpdatedCount rewrites the count text, and Updated
 * forwards a progress value to the meter. Both act on controls the constructor creates. Font sizes
 * for the three top labels are recomputed from the height on every layout pass, so the text grows
 * and shrinks with the header.
 */
using System;
using System.Collections.Generic;
using Dalvotra.CustomViews.Components;
using Xamarin.Forms;

namespace Dalvotra.CustomViews.HeaderViews
{
    /// <summary>
    /// =================
    /// ChannelListHeaderView
    /// - Header for channel list before antenna data view
    /// - Displays While In View Channel List
    /// =================
    /// </summary>
    public class ChannelListHeaderView : ContentView
    {
        //UI Components.
        CenteredLabel titleLabel;
        /// <summary>
        /// Shows "Scanning.." from construction until the first UpdatedCount call replaces it.
        /// </summary>
        CenteredLabel channelCountLabel;
        CenteredLabel[] tableLabels;
        CenteredLabel antennaStatusLabel; 
        Grid viewGrid;
        /// <summary>
        /// Kept in a field so that Updated can reach the meter after construction.
        /// </summary>
        ProgressMeter scanProgressMeter;

        /// <summary>
        /// Replaces the whole line each call, so only the latest count shows; e.g. 12 gives "Total
        /// Channels: 12".
        /// </summary>
        public void UpdatedCount(int channelCount) {
            channelCountLabel.Text = "Total Channels: " + channelCount.ToString();
        }

        public void UpdatedScanChannels(List<int> channels) {
            string display = "";
            foreach (int i in channels) {
                display += $"{i} ";
            }


        }

        public ChannelListHeaderView()
        {
            //Init and Set Defaults Here.
            titleLabel = new CenteredLabel { Text = "Channel List", BackgroundColor = Color.Transparent };
            channelCountLabel = new CenteredLabel { Text = "Total Channels: Scanning..", BackgroundColor = Color.Transparent};
            antennaStatusLabel = new CenteredLabel { Text = "Antenna Status: Online ", BackgroundColor = Color.Transparent};

            //Create the grid and add each column and row definition here.
            viewGrid = new Grid { BackgroundColor = Color.White, RowDefinitions = {
                new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.01, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(0.485, GridUnitType.Star) },
            }, ColumnDefinitions = {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
            } };
            // A BoxView with only a background colour draws as a filled bar. Its 0.01 star row
            // (about 1% of the grid height) sets its thickness, and the side margins inset it 10
            // units from each edge.
            var line1 = new BoxView { Margin = new Thickness(10, 0, 10, 0), BackgroundColor = Color.Blue };
            //Add UI Components for view.
            viewGrid.Children.Add(titleLabel, 0, 0);
            viewGrid.Children.Add(channelCountLabel, 0, 1);
            viewGrid.Children.Add(antennaStatusLabel, 0, 2);
            viewGrid.Children.Add(line1, 0, 3);

            // Nested grid for the bottom 0.485 star row: the caption takes 30% of that space and
            // the meter 70%.
            var scanContainer = new Grid {
                Margin = new Thickness(0, 0, 0, 0),
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(0.3, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                
            };
            // The negative bottom margin lets the caption reach 5 units past its row, pulling it
            // closer to the meter below.
            var misc = new CenteredLabel { Text = "Continuous Scan", VerticalTextAlignment=TextAlignment.Start, FontSizeFactor=1.0,  Margin = new Thickness(0, 0, 0, -5) };
            scanProgressMeter = new ProgressMeter(50);
            scanContainer.Children.Add(misc, 0, 0);
            scanContainer.Children.Add(scanProgressMeter,0,1);

            viewGrid.Children.Add(scanContainer, 0, 4);


            // The frame wraps the whole grid, so its 5-unit padding and rounded corners surround
            // every row.
            Frame view = new Frame { HasShadow = false, Content = viewGrid, Margin = new Thickness(0, 0, 0, 0), Padding = new Thickness(5), CornerRadius = 5f };
            // Apply View Here.
            Content = view;
        }

        /// <summary>
        /// Only the meter changes; the count and status labels keep their text.
        /// </summary>
        public void Updated(int Progress) {
            scanProgressMeter.UpdateProgress(Progress);
        }

        /// <summary>
        /// Sizes follow height: a 160-unit header gets a size-20 title and size-16 count and status
        /// text.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            //Fonts
            titleLabel.FontSize = height * 0.125;
            channelCountLabel.FontSize = height * 0.1;
            antennaStatusLabel.FontSize = height * 0.1;
        }
    }
}
