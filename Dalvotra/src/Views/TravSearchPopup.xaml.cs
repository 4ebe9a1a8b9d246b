/*
 * Shows a popup that collects search options and then hands them to the home page's view model to
 * start a search. The constructor builds all of its views in code: a GPS switch, a coordinates
 * line when a current location exists, a "moved" switch, the target satellites, and Search and
 * Cancel buttons. The two switches write into GPSEnabled and useLastKnown through their Toggled
 * handlers, and the Search handler reads those flags when it calls StartSearch. ButtonClicked is
 * shared by both buttons, so only the first press of either one acts.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalvotra.Utility;
using System.Threading.Tasks;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravSearchPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set by the first press of Search or Cancel. Both handlers check it first, so a second
        /// tap, or a tap on the other button, is ignored while the popup closes.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Starts true to match the GPS switch's initial on state, and is cleared in the
        /// constructor when there is no current location. When false, the search is started with a
        /// null location.
        /// </summary>
        public bool GPSEnabled { get; set; } = true;
        /// <summary>
        /// Inverse of the "moved" switch: turning the switch off (not moved) makes this true. It
        /// starts false to match the switch's initial on state, and it is passed as the last
        /// StartSearch argument.
        /// </summary>
        public bool useLastKnown { get; set; }
        /// <summary>
        /// Cleared in the constructor when TravHomePage.currentLocation is null.
        /// </summary>
        public bool hasLocation { get; set; } = true;


        /// <summary>
        /// The page is used only by the Search handler, to reach its viewModel.
        /// </summary>
        public TravSearchPopup(TravHomePage page)
        {
            // Must run before the stack layout is filled further down.
            InitializeComponent();

            // Five points larger than the base font, with a bottom margin that separates the
            // heading from the options grid.
            Label SearchLabel = new Label() { Text = "Ready to start a search?", FontSize = App.fontSize + 5 };
            SearchLabel.Margin = new Thickness(5, 5, 5, 25);
            SearchLabel.HorizontalOptions = LayoutOptions.Center;

            Switch LastKnownSwitch = new Switch
            {
                IsToggled = true,
                OnColor = DalvotraColors.DalvotraBlue(),
                ThumbColor = Color.LightGray,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,

            };

            Label LastKnownLabel = new Label { Text = "Use GPS", FontSize = App.fontSize, Margin = new Thickness(5) };
            LastKnownLabel.VerticalOptions = LayoutOptions.Center;
            LastKnownLabel.HorizontalOptions = LayoutOptions.Start;

            // Text is set only when a location exists. The smaller font and 25-unit left margin
            // indent it under the GPS label.
            Label LastKnownSub = new Label { FontSize = App.fontSize - 2, Margin = new Thickness(25, 5, 5, 5) };
            LastKnownSub.VerticalOptions = LayoutOptions.Center;
            LastKnownSub.HorizontalOptions = LayoutOptions.Start;



            // Create an option to indicate if the user has moved or not 

            Switch hasDishMovedCounter = new Switch
            {
                IsToggled = true,
                OnColor = DalvotraColors.DalvotraBlue(),
                ThumbColor = Color.LightGray,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            Label hasDishMovedLabel = new Label { Text = "Have you moved?", FontSize = App.fontSize, Margin = new Thickness(5) };
            hasDishMovedLabel.VerticalOptions = LayoutOptions.Center;
            hasDishMovedLabel.HorizontalOptions = LayoutOptions.Start;

            // Starts by listing all three satellites; the branches below shorten the text.
            Label satInfo = new Label { Text = $"Target Satellites: {TravHomePage.satelliteConfig.Primary}, {TravHomePage.satelliteConfig.AltOne}, {TravHomePage.satelliteConfig.AltTwo}", FontSize = App.fontSize - 2 , Margin = new Thickness(25, 5, 5, 5)};
            satInfo.VerticalOptions = LayoutOptions.Center;
            satInfo.HorizontalOptions = LayoutOptions.Start;

            // A zero counts as no alternative. Both zero leaves only Primary, and AltTwo alone
            // zero leaves Primary and AltOne. If only AltOne is zero, all three stay listed, the
            // zero included.
            if (TravHomePage.satelliteConfig.AltOne.Equals(0) && TravHomePage.satelliteConfig.AltTwo.Equals(0))
            {
                satInfo.Text = $"Target Satellites: {TravHomePage.satelliteConfig.Primary}";
            }
            else if(TravHomePage.satelliteConfig.AltTwo.Equals(0))
            {
                satInfo.Text = $"Target Satellites: {TravHomePage.satelliteConfig.Primary}, {TravHomePage.satelliteConfig.AltOne}";
            } 


            Grid optionsGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 15, 5, 35)
            };
            // Three equal rows suit the layout without a location; the else branch adds a fourth.
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // The weights sum to 1, so the columns take 5%, 65% and 30% of the width. The first
            // column stays empty as an indent, labels go in the second and switches in the third.
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.05, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.65, GridUnitType.Star) });
            optionsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.30, GridUnitType.Star) });

            // If the gps cannot give us a location, skip this step
            if (TravHomePage.currentLocation == null)
            {
                // Arguments are column then row.
                optionsGrid.Children.Add(LastKnownLabel, 1, 0);
                optionsGrid.Children.Add(LastKnownSwitch, 2, 0);

                optionsGrid.Children.Add(hasDishMovedLabel, 1, 1);
                optionsGrid.Children.Add(hasDishMovedCounter, 2, 1);


                // Satellite info
                optionsGrid.Children.Add(satInfo, 1, 2);
                // Spans the switch column too, so the text isn't squeezed into the 65% label
                // column.
                Grid.SetColumnSpan(satInfo, 2);

                // This runs before the Toggled handlers are attached below, so no event fires and
                // GPSEnabled must be cleared by hand.
                LastKnownSwitch.IsToggled = false;
                GPSEnabled = false;
                hasLocation = false;
            } else
            {
                // latitude and longitude
                // latitude 
                string testLatString = string.Format($"{string.Format("{0:0.00}", TravHomePage.currentLocation.Latitude)}");
                string[] splitLatString = testLatString.Split('.');
                if (splitLatString.Equals(1))
                {
                    testLatString += ".00";
                }
                else if (splitLatString.Equals(2))
                {
                    if (splitLatString[1].Length.Equals(1))
                    {
                        testLatString += "0";
                    }
                }


                string testLongString = string.Format($"{string.Format("{0:0.00}", TravHomePage.currentLocation.Longitude)}");
                string[] splitLongString = testLatString.Split('.');
                if (splitLongString.Equals(1))
                {
                    testLongString += ".00";
                }
                else if (splitLongString.Equals(2))
                {
                    if (splitLongString[1].Length.Equals(1))
                    {
                        testLongString += "0";
                    }
                }
                LastKnownSub.Text = $"Latitude: {testLatString}, Longitude: {testLongString}";



                // An extra row for the coordinates line in row 1, which pushes the moved switch
                // and the satellites down one row each.
                optionsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                optionsGrid.Children.Add(LastKnownLabel, 1, 0);
                optionsGrid.Children.Add(LastKnownSwitch, 2, 0);


                // GPS info  
                optionsGrid.Children.Add(LastKnownSub, 1, 1);
                Grid.SetColumnSpan(LastKnownSub, 2);


                optionsGrid.Children.Add(hasDishMovedLabel, 1, 2);
                optionsGrid.Children.Add(hasDishMovedCounter, 2, 2);

                // Satellite info
                optionsGrid.Children.Add(satInfo, 1, 3);
                Grid.SetColumnSpan(satInfo, 2);
            }

            // Attached only after the initial switch states are set, so those settings can't
            // trigger the handlers.
            LastKnownSwitch.Toggled += EnableGPS_Toggled;
            hasDishMovedCounter.Toggled += LastKnownGPS_Toggled;


            // Buttons
            Button search_b = new Button { Text = "Search", TextColor = Color.White, FontSize = App.fontSize, BackgroundColor = Color.FromHex("#008bce"), Margin = new Thickness(0, 0, 0, 10) };
            Button cancel_b = new Button { Text = "Cancel", FontSize = App.fontSize, TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), Margin = new Thickness(0, 0, 0, 10) };

            // Closes the popup without starting a search.
            cancel_b.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    try
                    {
                        await PopupNavigation.Instance.PopAsync();
                    }
                    catch
                    {
                    }
                }
            };

            Grid buttongrid = new Grid();
            buttongrid.Padding = new Thickness(20, 10, 20, 0);
            // A single 50-unit row. Cancel goes in column 0 and Search in column 1, so Cancel sits
            // on the left.
            buttongrid.RowDefinitions.Add(new RowDefinition { Height = 50 });

            buttongrid.Children.Add(search_b, 1, 0);
            buttongrid.Children.Add(cancel_b, 0, 0);


            // The waiting label and activity indicator are built now but shown only once Search is
            // pressed.
            Label WaitingLabel = new Label { Text = "Starting a search...", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize };
            WaitingLabel.HorizontalOptions = LayoutOptions.Center;
            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true
            };




            // Add the views
            stack.Children.Add(SearchLabel);
            stack.Children.Add(optionsGrid);
            stack.Children.Add(buttongrid);



            // Swaps the form for the waiting views so the options can't change after the search
            // starts.
            search_b.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;

                    stack.Children.Remove(SearchLabel);
                    stack.Children.Remove(optionsGrid);
                    stack.Children.Remove(buttongrid);

                    stack.Children.Add(WaitingLabel);
                    stack.Children.Add(activityIndicator);


                    // When GPSEnabled is true, currentLocation was non-null at construction, since
                    // otherwise the flag was cleared there.
                    if (!GPSEnabled)
                    {
                        page.viewModel.StartSearch(TravHomePage.satelliteConfig, null, useLastKnown);
                    }
                    else
                    {
                        page.viewModel.StartSearch(TravHomePage.satelliteConfig, TravHomePage.currentLocation, useLastKnown);
                    }

                    // Keeps the waiting message visible for two seconds before the popup closes.
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    try
                    {
                        await PopupNavigation.Instance.PopAsync();
                    }
                    catch
                    {
                    }
                }
            };
        }

        private void LastKnownGPS_Toggled(object sender, ToggledEventArgs e)
        {

            // Switch off means "not moved", which selects the last known location.
            if (!e.Value)
            {
                useLastKnown = (true);

            }
            else
            {
                useLastKnown = (false);

            }
        }

        // turn on off the use of gps for locations 
        private void EnableGPS_Toggled(object sender, ToggledEventArgs e)
        {
            // Mirrors the GPS switch state directly.
            if (e.Value)
            {
                GPSEnabled = (true);
            }
            else
            {
                GPSEnabled = false;
            }
        }


    }
}
