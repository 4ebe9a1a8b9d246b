/*
 * Builds a dealer finder page: the user picks a dealer type and one of three search modes (a typed
 * address, a state or province, or the device position), then sees the results as pins on a map.
 * The constructor only creates the views and wires their handlers. StatsTask runs once, 500 ms
 * later, and loads dealer types, countries and states from the server, and the device position
 * when currentLocation is true. While an address is typed, addressEntry_TextChanged geocodes it
 * into the fields the address search reads. The Find Dealers handler validates the inputs, queries
 * the server, fills both pin collections of dealerMap and shows the map; Reset puts the page back
 * to the picker stage. Navigation and the buttons share one ButtonClicked debounce flag, and
 * several string fields use "N/A" to mean not set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalvotra.CustomViews.MapViews;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Rollbar;
using Rg.Plugins.Popup.Services;
using System.Linq;
using ZXing;
using Plugin.Geolocator;
using Dalvotra.Utility;

namespace Dalvotra
{
    public partial class DealerMapPage : ContentPage
    {
        public bool preventBackButton { get; set; }
        /// <summary>
        /// Set to true by the DealerTypePicker handler once a name with a known ID has been picked.
        /// All three search branches of Find Dealers refuse to run while it is false and show "A
        /// dealer type must be chosen".
        /// </summary>
        public bool dealerIDChosen { get; set; }
        /// <summary>
        /// One flag shared by the back arrow, the hardware back button, Cancel, Reset and all three
        /// Find Dealers branches. Each sets it to true, does its work and clears it with a one-shot
        /// Device.StartTimer: 500 ms after a navigation, 1 second after Reset or a search. A second
        /// tap inside that window does nothing.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// The dealer type ID as text, taken from dealerTypeIDDictionary. It is joined unchanged
        /// into the dealer_type_id parameter of every search query.
        /// </summary>
        public string dealerNumber { get; set; }
        public string requestLatitude { get; set; }
        public string requestLongitude { get; set; }
        /// <summary>
        /// The map center for the address search, written by geocoding, and for the state search,
        /// written from the first dealer returned. The current-location search centers on
        /// userLat/userLong instead.
        /// </summary>
        public double numericLat { get; set; }
        public double numericLong { get; set; }
        /// <summary>
        /// The device position, read once in StatsTask when the page is opened with currentLocation
        /// true. The current-location query and map center use it, and so does the "Current
        /// Location" pin on iOS. It stays 0 if no position was stored.
        /// </summary>
        public double userLat { get; set; }
        public double userLong { get; set; }
        /// <summary>
        /// True once StatesPicker has been filled for some country. The country handler then knows
        /// that the previous country's state names must be removed from the picker before the new
        /// ones are added.
        /// </summary>
        public bool statesadded { get; set; }
        /// <summary>
        /// The ID of the chosen country. The country handler compares it with each state's
        /// country.id to decide which states to list.
        /// </summary>
        public int countryCode { get; set; }
        /// <summary>
        /// The chosen state's ID as text, sent as state_id in the byState query. It holds "N/A"
        /// until a state is picked, and the state branch of Find Dealers rejects the search while
        /// it still has that value.
        /// </summary>
        public string stateCode { get; set; }

        /// <summary>
        /// A custom map with two pin collections that are kept in step: the standard Pins and
        /// DalvotraPins. It is created once in the constructor and reused. Each successful search
        /// adds to both collections and Reset empties both.
        /// </summary>
        DalvotraDealerMap dealerMap;
        Button ContinueButton;
        Picker DealerTypePicker;
        Picker SearchTypePicker;

        /// <summary>
        /// The row that holds Cancel and Find Dealers. The search-type handler removes it and adds
        /// it again, so it always sits after whichever inputs are showing.
        /// </summary>
        Grid buttongrid;
        Entry addressEntry;
        Label addressText;
        Entry distanceEntry;
        Picker CountryPicker;
        Picker StatesPicker;
        /// <summary>
        /// Shows validation, no-result and server messages in red. Find Dealers blanks its text on
        /// every tap, before it chooses a branch.
        /// </summary>
        Label ErrorLabel;
        /// <summary>
        /// StatsTask fills this with the lists of countries and states. The country handler reads
        /// its states to build the state list, so these lists must be loaded before the country
        /// picker is used.
        /// </summary>
        public DalvotraWebServer webServerInfo { get; set; }

        /// <summary>
        /// Scratch values that the result loops parse each dealer's coordinates into;
        /// addressEntry_TextChanged also sets them to zero. TryParse leaves 0 in them when the text
        /// does not parse.
        /// </summary>
        double lat = 0;
        double longitude = 0;

        /// <summary>
        /// Maps dealer type names to their IDs. The picker shows the names, so the selected item's
        /// text is the key used to look up the ID. Names must be unique, because Dictionary.Add
        /// throws on a duplicate key.
        /// </summary>
        Dictionary<string, string> dealerTypeIDDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Maps country names to their integer IDs. StatsTask fills it, and the country picker
        /// shows its keys.
        /// </summary>
        Dictionary<string, int> countryDictionary = new Dictionary<string, int>();
        /// <summary>
        /// Maps state names to state IDs as text. It is rebuilt for each country selection, so it
        /// only ever holds the states of the current country.
        /// </summary>
        Dictionary<string, string> stateDictionary = new Dictionary<string, string>();
        /// <summary>
        /// The text of the selected SearchTypePicker item, or "N/A" before any choice. Find Dealers
        /// compares it with the two fixed item strings. Any other value, in practice "Use My
        /// Current Location", takes the third branch.
        /// </summary>
        public string typeChosen { get; set; }
        public string imagePath { get; set; }

        /// <summary>
        /// currentLocation tells StatsTask to read the device position and offer the
        /// current-location search. The Find Dealers branches also capture it to decide whether to
        /// add a user pin on iOS. The constructor loads no data; StatsTask does that after a short
        /// delay.
        /// </summary>
        public DealerMapPage(bool currentLocation)
        {
             InitializeComponent();

            // These "N/A" values are the sentinels that Find Dealers checks. Reset writes the same
            // four values, so the two places must stay in step.
            requestLatitude = "N/A";
            requestLongitude = "N/A";
            stateCode = "N/A";
            typeChosen = "N/A";
            statesadded = false;

            webServerInfo = new DalvotraWebServer();

            stack.HorizontalOptions = LayoutOptions.FillAndExpand;
            stack.VerticalOptions = LayoutOptions.FillAndExpand;
            stack.BackgroundColor = Color.White;

            // The prefix is for embedded resource names. An image is found as "Dalvotra.images."
            // plus its file name.
            imagePath = "Dalvotra.images.";

            BackgroundImage = "Background960x1440.png";

            // Closes the side menu of the app's master-detail page as this page opens.
            App.MasterDetailPage.IsPresented = false;

			// The arrow image and an empty transparent Frame are put in the same grid cell (0,0)
			// and share one tap recognizer, so a tap on either one goes back.
			var backButton = new Image
            {
                Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(5, 5, 5, 5),
                Opacity = 1,
            };

            var backbutton = new Frame
            {
                BackgroundColor = Color.Transparent,
                HasShadow = false,
            };

            TapGestureRecognizer backbuttonTapped = new TapGestureRecognizer();
            // Pops this page. The flag is cleared 500 ms after the pop finishes; the timer
            // callback returns false, so it runs only once.
            backbuttonTapped.Tapped += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    await Navigation.PopAsync();

                    Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                }

            };

            // A header bar 45 units high with three star-sized columns in the ratio 0.15 : 0.6 :
            // 0.25. The back control goes in column 0 and the logo in column 2.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

            grid.BackgroundColor = Color.FromHex("#6D6E71");
            var WLogo = new Image
            {
                Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 5, 5, 5),
                Opacity = 1,
            };

            grid.Children.Add(WLogo, 2, 0);
            grid.Children.Add(backbutton, 0, 0);
            grid.Children.Add(backButton, 0, 0);

            backButton.GestureRecognizers.Add(backbuttonTapped);
            backbutton.GestureRecognizers.Add(backbuttonTapped);
            var textLabel = new Label
            {
                Text = "Find a Dealer",
                FontSize = App.fontSize + 5,
                TextColor = Color.FromHex("#565656"),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20, 0, 0)
            };

            var hBar = new Grid
            {
                BackgroundColor = DalvotraColors.DalvotraBlue(),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 5,
                Margin = new Thickness(10, 5, 10, 20)
            };

            // Empty at first. StatsTask adds the keys of dealerTypeIDDictionary once the dealer
            // types have loaded.
            DealerTypePicker = new Picker { Title = "Select Dealer Type", VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(15, 5, 15, 0) };
            DealerTypePicker.FontSize = App.fontSize;

            dealerTypeIDDictionary = new Dictionary<string, string>();

            // Turns the chosen name into its ID through dealerTypeIDDictionary. Index -1 means
            // nothing is selected and is ignored.
            DealerTypePicker.SelectedIndexChanged += (sender, e) =>
            {
                try
                {
                    if (DealerTypePicker.SelectedIndex != -1)
                    {
                        var selection = DealerTypePicker.Items[DealerTypePicker.SelectedIndex];

                        var ID = dealerTypeIDDictionary[selection];

                        dealerNumber = ID;

                        dealerIDChosen = true;
                    }
                }
                catch (Exception ex)
                {
                    // Every handler here uses the same error pattern: the exception is logged to
                    // Rollbar, and only when App.displayErrorMSG is set is it also printed and
                    // followed by a popup saying support was notified. In these synchronous
                    // handlers the popup push is not awaited.
                    Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(ex.ToString());
                        PopupPage popuppage = new PopupPage(true);
                        popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        PopupNavigation.Instance.PushAsync(popuppage);
                    }
                }
            };

            countryDictionary = new Dictionary<string, int>();
            stateDictionary = new Dictionary<string, string>();

            SearchTypePicker = new Picker { Title = "Select Search Type", VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(15, 5, 15, 0) };
            SearchTypePicker.FontSize = App.fontSize;

            // Two fixed item strings. StatsTask may add a third, "Use My Current Location", when a
            // device position is found. The handlers test these exact texts with Equals, so
            // renaming an item means changing each of those checks.
            SearchTypePicker.Items.Add("Enter Address");
            SearchTypePicker.Items.Add("Select State or Province");

            // Rebuilds the input area for the chosen search type. Each branch hides and removes
            // the views it does not want, along with buttongrid, then adds its own views and
            // buttongrid again, so the buttons end up last. The handler refers to CountryPicker,
            // StatesPicker and the entries, which are assigned further down. That works because
            // the handler can't fire before the constructor has finished.
            SearchTypePicker.SelectedIndexChanged += (sender, e) =>
            {
                try
                {
                    if (SearchTypePicker.SelectedIndex != -1)
                    {
                        typeChosen = SearchTypePicker.Items[SearchTypePicker.SelectedIndex];

                        if (typeChosen.Equals("Enter Address"))
                        {
                            // Address mode. addressText stays hidden until
                            // addressEntry_TextChanged has a result; the address entry, distance
                            // entry and buttons are shown.
                            CountryPicker.IsVisible = false;
                            StatesPicker.IsVisible = false;
                            addressText.IsVisible = false;
                            addressEntry.IsVisible = true;
                            distanceEntry.IsVisible = true;
                            buttongrid.IsVisible = true;

                            try
                            {
                                // Remove on a view that is not in stack just returns false, so
                                // these calls work whichever mode was showing before. The empty
                                // catch keeps a failure here from stopping the rebuild.
                                stack.Children.Remove(CountryPicker);
                                stack.Children.Remove(StatesPicker);
                                stack.Children.Remove(buttongrid);
                            }
                            catch
                            {

                            }

                            // addressText is added while hidden. This puts it just above
                            // addressEntry, ready for a geocoding result to make it visible.
                            stack.Children.Add(addressText);
                            stack.Children.Add(addressEntry);
                            stack.Children.Add(distanceEntry);
                            stack.Children.Add(buttongrid);
                        }
                        else if (typeChosen.Equals("Select State or Province"))
                        {
                            // State mode. At first only the country picker is shown; StatesPicker
                            // appears once the country handler has filled it.
                            CountryPicker.IsVisible = true;
                            StatesPicker.IsVisible = false;
                            addressText.IsVisible = false;
                            addressEntry.IsVisible = false;
                            distanceEntry.IsVisible = false;

                            try
                            {
                                stack.Children.Remove(addressText);
                                stack.Children.Remove(addressEntry);
                                stack.Children.Remove(distanceEntry);
                                stack.Children.Remove(buttongrid);
                            }
                            catch
                            {

                            }

                            buttongrid.IsVisible = true;

                            stack.Children.Add(CountryPicker);
                            stack.Children.Add(StatesPicker);
                            stack.Children.Add(buttongrid);

                        }
                        else
                        {
                            // Any other item, which in practice is the current-location item. Only
                            // the distance entry and the buttons are needed, because the position
                            // comes from the device.
                            CountryPicker.IsVisible = false;
                            StatesPicker.IsVisible = false;
                            addressText.IsVisible = false;
                            addressEntry.IsVisible = false;
                            distanceEntry.IsVisible = true;
                            buttongrid.IsVisible = true;

                            try
                            {
                                stack.Children.Remove(CountryPicker);
                                stack.Children.Remove(StatesPicker);
                                stack.Children.Remove(addressText);
                                stack.Children.Remove(addressEntry);
                                stack.Children.Remove(buttongrid);
                            }
                            catch
                            {

                            }

                            stack.Children.Add(distanceEntry);
                            stack.Children.Add(buttongrid);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(ex.ToString());
                        PopupPage popuppage = new PopupPage(true);
                        popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        PopupNavigation.Instance.PushAsync(popuppage);
                    }
                }
            };

            CountryPicker = new Picker { Title = "Select Country", VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(15, 5, 15, 0) };

            CountryPicker.FontSize = App.fontSize;

            // Filters the states that StatsTask loaded down to the chosen country and fills
            // StatesPicker again with their names.
            CountryPicker.SelectedIndexChanged += (sender, e) =>
            {
                try
                {
                    if (CountryPicker.SelectedIndex != -1)
                    {
                        // Clears the state picker's selection before its items are replaced. The
                        // state handler ignores index -1, so this does not change stateCode.
                        StatesPicker.SelectedIndex = -1;

                        var selection = CountryPicker.Items[CountryPicker.SelectedIndex];

                        countryCode = countryDictionary[selection];

                        try
                        {
                            // Unfocusing the other inputs closes any keyboard or picker that is
                            // open. The empty catch keeps a failure here from stopping the
                            // refresh.
                            StatesPicker.Unfocus();
                            SearchTypePicker.Unfocus();
                            DealerTypePicker.Unfocus();
                            addressEntry.Unfocus();
                            distanceEntry.Unfocus();
                        }
                        catch { }

                        //refresh states
                        if (statesadded)
                        {
                            // CountryKeys is taken from the old dictionary before the field is
                            // pointed at a new one. The loop below therefore still walks the
                            // previous country's names and removes only those from the picker.
                            var CountryKeys = stateDictionary.Keys;

                            stateDictionary = new Dictionary<string, string>();

                            foreach (string key in CountryKeys)
                            {
                                StatesPicker.Items.Remove(key);
                            }
                        }

                        // Keeps only the states whose country.id equals countryCode. Example: with
                        // countryCode 2, a state whose country.id is 1 is skipped. If one country
                        // has the same state name twice, Add throws and the catch below logs it.
                        foreach (var state in webServerInfo.states)
                        {
                            if (state.country.id == countryCode)
                            {
                                stateDictionary.Add(state.name, state.id.ToString());
                            }
                        }

                        // Set only after the new names are in stateDictionary, so the next country
                        // selection has something to remove.
                        statesadded = true;

                        foreach (string key in stateDictionary.Keys)
                        {
                            StatesPicker.Items.Add(key);
                        }

                        StatesPicker.IsVisible = true;

                    }
                }
                catch (Exception ex)
                {
                    Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(ex.ToString());
                        PopupPage popuppage = new PopupPage(true);
                        popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        PopupNavigation.Instance.PushAsync(popuppage);
                    }
                }
            };

            StatesPicker = new Picker { Title = "Select State or Province", VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(15, 5, 15, 0) };

            StatesPicker.FontSize = App.fontSize;

            // Looks up the chosen name's ID and stores it as text in stateCode, which the byState
            // query reads.
            StatesPicker.SelectedIndexChanged += (sender, e) =>
            {
                try
                {
                    if (StatesPicker.SelectedIndex != -1)
                    {
                        var selection = StatesPicker.Items[StatesPicker.SelectedIndex];
                        stateCode = stateDictionary[selection];

                        try
                        {
                            CountryPicker.Unfocus();
                            SearchTypePicker.Unfocus();
                            DealerTypePicker.Unfocus();
                            addressEntry.Unfocus();
                            distanceEntry.Unfocus();
                        }
                        catch { }

                    }
                }
                catch (Exception ex)
                {
                    Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(ex.ToString());
                        PopupPage popuppage = new PopupPage(true);
                        popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        PopupNavigation.Instance.PushAsync(popuppage);
                    }
                }
            };

            // Starts hidden with the text "Address". addressEntry_TextChanged shows it and changes
            // it to a green "Valid Address" or a red "Invalid Address". Reset sets the text back
            // to "Address".
            addressText = new Label
            {
                Text = "Address",
                FontSize = App.fontSize,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#565656"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false,
                Margin = new Thickness(5, 5, 0, 0)
            };

            addressEntry = new Entry
            {
                Placeholder = "Enter address",
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Keyboard = Keyboard.Default,
                IsVisible = true,
                Margin = new Thickness(15, 5, 15, 0),
            };

            // This is the subscription that the address branch of Find Dealers removes before it
            // searches and adds back on the paths that show the inputs again.
            addressEntry.TextChanged += addressEntry_TextChanged;

            // Uses the numeric keyboard. The text is sent unchanged as the within parameter of the
            // query and is parsed separately to get the map radius in miles.
            distanceEntry = new Entry
            {
                Placeholder = "Within how many miles?",
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Keyboard = Keyboard.Numeric,
                IsVisible = true,
                Margin = new Thickness(15, 5, 15, 0),
            };

            Button findBtn = new Button
            {
                Text = "Find Dealers",
                TextColor = Color.White,
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };

            Button cancelBtn = new Button
            {
                Text = "Cancel",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
                IsVisible = true
            };

            // Labeled "Reset". It is added to stack only under the map after a successful search,
            // and its handler takes the page back to the picker stage.
            ContinueButton = new Button
            {
                Text = "Reset",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
            };

            // Leaves the page. It uses the same ButtonClicked guard and 500 ms release as the back
            // arrow.
            cancelBtn.Clicked += async (sender, e) =>
            {
                try
                {
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;

                        await Navigation.PopAsync();

                        Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                }
                catch (Exception ex)
                {
                    Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(ex.ToString());
                        PopupPage popuppage = new PopupPage(true);
                        popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        PopupNavigation.Instance.PushAsync(popuppage);
                    }
                }
            };

            // Puts the page back in the state StatsTask leaves it in. The map and every input view
            // are removed, and only the two top pickers are added again. All four pickers go back
            // to no selection, the sentinels are restored and every pin is removed. The flag is
            // released 1 second later.
            ContinueButton.Clicked += (sender, e) =>
            {
                try
                {
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;

                        //Remove view on page so that it can be refreshed with updated details
                        stack.Children.Remove(dealerMap);
                        stack.Children.Remove(ContinueButton);

                        // Each input view is removed whether or not it is present, so the two adds
                        // below start from just the header label, bar and ErrorLabel.
                        stack.Children.Remove(DealerTypePicker);
                        stack.Children.Remove(SearchTypePicker);
                        stack.Children.Remove(buttongrid);

                        stack.Children.Remove(addressEntry);
                        stack.Children.Remove(addressText);
                        stack.Children.Remove(distanceEntry);

                        stack.Children.Remove(CountryPicker);
                        stack.Children.Remove(StatesPicker);

                        stack.Children.Add(DealerTypePicker);
                        stack.Children.Add(SearchTypePicker);

                        ErrorLabel.IsVisible = false;

                        DealerTypePicker.IsVisible = true;
                        SearchTypePicker.IsVisible = true;

                        // Setting the indices to -1 raises SelectedIndexChanged. Each picker
                        // handler skips -1, so none of them does a lookup or rebuilds the layout.
                        DealerTypePicker.SelectedIndex = -1;
                        SearchTypePicker.SelectedIndex = -1;
                        CountryPicker.SelectedIndex = -1;
                        StatesPicker.SelectedIndex = -1;

                        requestLatitude = "N/A";
                        requestLongitude = "N/A";
                        stateCode = "N/A";
                        typeChosen = "N/A";

                        // An empty text does no lookup in addressEntry_TextChanged, which only
                        // geocodes text of at least 2 characters.
                        addressEntry.Text = "";
                        addressText.Text = "Address";
                        distanceEntry.Text = "";

                        // Adds back the geocoding handler that the address search removed before
                        // it ran.
                        addressEntry.TextChanged += addressEntry_TextChanged;

                        // The pins are first copied into local lists and then removed from the map
                        // by walking the copies, because removing items from a collection while
                        // enumerating it with foreach throws. Both collections are cleared so they
                        // stay in step.
                        var Pins = new List<Pin>();
                        var DalvotraPins = new List<DalvotraDealerPin>();

                        foreach (var pin in dealerMap.Pins)
                        {
                            Pins.Add(pin);
                        }

                        foreach (var pin in dealerMap.DalvotraPins)
                        {
                            DalvotraPins.Add(pin);
                        }

                        foreach (var pin in Pins)
                        {
                            dealerMap.Pins.Remove(pin);
                        }

                        foreach (var pin in DalvotraPins)
                        {
                            dealerMap.DalvotraPins.Remove(pin);
                        }

                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                }
                catch (Exception ex)
                {
                    Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                    if (App.displayErrorMSG)
                    {
                        Console.WriteLine(ex.ToString());
                        PopupPage popuppage = new PopupPage(true);
                        popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                        PopupNavigation.Instance.PushAsync(popuppage);
                    }
                }
            };

            // Runs one of three searches, chosen by typeChosen. The first is byLocation with the
            // geocoded address, the second is byState with the picked state, and any other value
            // runs byLocation with the device position. Each branch runs only while ButtonClicked
            // is false. It validates, shows a loading popup and queries the server off the UI
            // thread. Then it either shows the map with pins and Reset, or shows the inputs again
            // with a message.
            findBtn.Clicked += async (sender, e) =>
            {
                // Cleared before the checks so that a message from an earlier tap does not stay on
                // screen.
                ErrorLabel.Text = "";

                if ((typeChosen.Equals("Enter Address") && !ButtonClicked))
                {
                    try
                    {
                        ButtonClicked = true;

                        ErrorLabel.IsVisible = false;

                        // Stops live geocoding while the search runs. It is subscribed again when
                        // the inputs are shown again without a map, and by Reset.
                        addressEntry.TextChanged -= addressEntry_TextChanged;
                        bool isValid = true;

                        CountryPicker.Unfocus();
                        StatesPicker.Unfocus();
                        SearchTypePicker.Unfocus();
                        DealerTypePicker.Unfocus();
                        addressEntry.Unfocus();
                        distanceEntry.Unfocus();

                        // The checks run in order, and each failing check overwrites
                        // ErrorLabel.Text, so only the last failure is shown. Example: with no
                        // dealer type and an empty distance, both checks fail and the label reads
                        // "A valid distance must be entered".
                        if (dealerIDChosen == false)
                        {
                            isValid = false;
                            ErrorLabel.Text = "A dealer type must be chosen";
                        }
                        // requestLatitude and requestLongitude stay "N/A" until
                        // addressEntry_TextChanged resolves the typed text. A later failed lookup
                        // sets them back to "N/A".
                        if (requestLatitude.Equals("N/A") || requestLongitude.Equals("N/A"))
                        {
                            isValid = false;
                            ErrorLabel.Text = "A valid location could not be determined from the address entered";
                        }
                        if (distanceEntry.Text == null || distanceEntry.Text.Length == 0)
                        {
                            isValid = false;
                            ErrorLabel.Text = "A valid distance must be entered";
                        }

                        if (isValid)
                        {
                            // Parsed only for the map radius; the query sends distanceEntry.Text
                            // as it was typed.
                            double distance = 0;

                            double.TryParse(distanceEntry.Text, out distance);

                            // The inputs are hidden, not removed, so the no-result, server-error
                            // and exception paths below can make them visible again in place.
                            DealerTypePicker.IsVisible = false;
                            SearchTypePicker.IsVisible = false;
                            addressText.IsVisible = false;
                            addressEntry.IsVisible = false;
                            distanceEntry.IsVisible = false;
                            buttongrid.IsVisible = false;

                            // A loading popup made with PopupPage(false). It is pushed before the
                            // request, and each outcome below tries to pop it, ignoring any
                            // exception from the pop.
                            PopupPage popuppage = new PopupPage(false);
                            popuppage.setLabelText("Finding Dealers...", true);
                            await PopupNavigation.Instance.PushAsync(popuppage);

                            // Task.Run runs the dependency-service call on a thread-pool thread.
                            // The await then resumes this handler on the UI context, so the code
                            // after it can change views directly.
                            DalvotraWebServer dalvotraServer = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/dealers/search?search_type=byLocation&dealer_type_id=" + dealerNumber + "&latitude=" + requestLatitude + "&longitude=" + requestLongitude + "&within=" + distanceEntry.Text + ""));

                            // A null dealers array is handled as a server failure and an empty
                            // array as no matches; each case has its own message.
                            if (dalvotraServer.dealers != null)
                            {
                                if (dalvotraServer.dealers.Length != 0)
                                {
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }

                                    // Any exception while building pins, for example from a dealer
                                    // with no postal_code, ends the loop here silently. Pins added
                                    // before it stay, and the map is still shown.
                                    try
                                    {

                                        // Each dealer is added twice: to the Forms Pins collection
                                        // for the map, and to DalvotraPins, which holds the custom
                                        // pin data (Name, Url). Both must get the same entries in
                                        // the same order.
                                        foreach (var item in dalvotraServer.dealers)
                                        {
                                            lat = 0;
                                            longitude = 0;

                                            // Both coordinates are parsed with the invariant
                                            // culture, so "41.5" reads as 41.5 on any device
                                            // locale. Text that does not parse gives 0, which puts
                                            // the pin at that zero coordinate.
                                            Double.TryParse(item.latitude, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out lat);
                                            Double.TryParse(item.longitude, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out longitude);

                                            // Spaces in the street address become "+" and the city
                                            // and state code are joined with "+". Example: "12
                                            // Main St", "Springfield", "IL" gives
                                            // "12+Main+St+Springfield+IL", which goes into an
                                            // Apple Maps driving-directions link.
                                            var addressString = item.address.Replace(" ", "+") + "+" + item.postal_code.city + "+" + item.postal_code.county.state.code;
                                            var mapUrl = "http://maps.apple.com/?daddr=" + addressString + "&dirflg=d&t=m";
                                            dealerMap.Pins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.SearchResult,
                                                Label = item.name,
                                                Address = item.address + " " + item.postal_code.city + ", " + item.postal_code.county.state.code,
                                                Position = new Position(lat, longitude),
                                                Name = item.name,
                                                Url = mapUrl
                                            });
                                            // DalvotraPins mirrors Pins one to one, with the same
                                            // fields.
                                            dealerMap.DalvotraPins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.SearchResult,
                                                Label = item.name,
                                                Address = item.address + " " + item.postal_code.city + ", " + item.postal_code.county.state.code,
                                                Position = new Position(lat, longitude),
                                                Name = item.name,
                                                Url = mapUrl
                                            });
                                        }

                                        // On iOS an explicit "Current Location" pin is added at
                                        // the stored device position. On Android, StatsTask turns
                                        // on the map's own user marker instead.
                                        if ((currentLocation && Device.RuntimePlatform.Equals("iOS")))
                                        {
                                            dealerMap.Pins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.Generic,
                                                Label = "Current Location",
                                                Position = new Position(userLat, userLong),
                                                Name = "User",
                                            });
                                            dealerMap.DalvotraPins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.Generic,
                                                Label = "Current Location",
                                                Position = new Position(userLat, userLong),
                                                Name = "User"
                                            });
                                        }
                                    }
                                    catch
                                    {

                                    }

                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }

                                    // Centers on the geocoded address, with the entered distance
                                    // as the radius. Example: "25" gives a region with a 25-mile
                                    // radius around numericLat/numericLong.
                                    MapSpan centerSpan = MapSpan.FromCenterAndRadius(
                                new Position(numericLat, numericLong), Distance.FromMiles(distance));

                                    dealerMap.MoveToRegion(centerSpan);

                                    // The map and Reset are added after the hidden inputs, so they
                                    // fill the page below the header.
                                    stack.Children.Add(dealerMap);
                                    stack.Children.Add(ContinueButton);

                                    stack.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    stack.VerticalOptions = LayoutOptions.FillAndExpand;
                                    stack.IsVisible = true;
                                    dealerMap.IsVisible = true;
                                }
                                else
                                {
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }

                                    // No matches. The address-mode inputs come back with the
                                    // message, and geocoding is subscribed again so the user can
                                    // edit the address.
                                    ErrorLabel.Text = "No dealers could be found based on your criteria. Please adjust and try again";

                                    ErrorLabel.IsVisible = true;
                                    DealerTypePicker.IsVisible = true;
                                    SearchTypePicker.IsVisible = true;
                                    addressText.IsVisible = true;
                                    addressEntry.IsVisible = true;
                                    distanceEntry.IsVisible = true;
                                    buttongrid.IsVisible = true;
                                    addressEntry.TextChanged += addressEntry_TextChanged;

                                }
                            }
                            else
                            {
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch
                                {

                                }

                                // A null dealers array is reported as a server problem. The inputs
                                // come back and geocoding is subscribed again, as in the no-match
                                // case.
                                ErrorLabel.Text = "There was an issue getting information from the server. Please try again";

                                ErrorLabel.IsVisible = true;
                                DealerTypePicker.IsVisible = true;
                                SearchTypePicker.IsVisible = true;
                                addressText.IsVisible = true;
                                addressEntry.IsVisible = true;
                                distanceEntry.IsVisible = true;
                                buttongrid.IsVisible = true;
                                addressEntry.TextChanged += addressEntry_TextChanged;

                            }
                        }
                        else
                        {
                            // Validation failed. ErrorLabel.Text was set by the checks above.
                            // Geocoding is subscribed again because it was removed at the start of
                            // this branch.
                            addressEntry.TextChanged += addressEntry_TextChanged;
                            ErrorLabel.IsVisible = true;
                        }

                        // Releases the flag one second after this point, whatever the outcome. The
                        // catch below clears it at once instead.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                    catch (Exception ex)
                    {
                        // Logs the exception, tries to close the loading popup, shows the
                        // address-mode inputs again and clears the flag at once.
                        Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                        try
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        catch
                        {

                        }

                        DealerTypePicker.IsVisible = true;
                        SearchTypePicker.IsVisible = true;
                        addressText.IsVisible = true;
                        addressEntry.IsVisible = true;
                        distanceEntry.IsVisible = true;
                        buttongrid.IsVisible = true;
                        // Removing and then adding leaves exactly one geocoding subscription,
                        // provided the handler was attached at most once when the exception was
                        // thrown.
                        addressEntry.TextChanged -= addressEntry_TextChanged;
                        addressEntry.TextChanged += addressEntry_TextChanged;
                        ButtonClicked = false;

                        if (App.displayErrorMSG)
                        {
                            // On iOS, an exception whose text contains "Dealer pin not found" is
                            // shown as the no-results message instead of the generic popup. This
                            // whole block, that message included, runs only when
                            // App.displayErrorMSG is set.
                            if (Device.RuntimePlatform.Equals("iOS"))
                            {
                                if (ex.ToString().Contains("Dealer pin not found"))
                                {
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }

                                    ErrorLabel.Text = "No dealers could be found based on your criteria. Please adjust and try again";

                                    ErrorLabel.IsVisible = true;
                                    DealerTypePicker.IsVisible = true;
                                    SearchTypePicker.IsVisible = true;
                                    addressText.IsVisible = true;
                                    addressEntry.IsVisible = true;
                                    distanceEntry.IsVisible = true;
                                    buttongrid.IsVisible = true;

                                }
                                else
                                {
                                    Console.WriteLine(ex.ToString());
                                    PopupPage popuppage = new PopupPage(true);
                                    popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                    await PopupNavigation.Instance.PushAsync(popuppage);
                                }
                            }
                            else
                            {
                                Console.WriteLine(ex.ToString());
                                PopupPage popuppage = new PopupPage(true);
                                popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                await PopupNavigation.Instance.PushAsync(popuppage);
                            }
                        }
                    }
                }
                else if (typeChosen.Equals("Select State or Province") && !ButtonClicked)
                {
                    // The state search follows the same steps as the address search, but sends
                    // state_id instead of coordinates and has no distance input.
                    try
                    {
                        ButtonClicked = true;

                        ErrorLabel.IsVisible = false;

                        bool isValid = true;

                        CountryPicker.Unfocus();
                        StatesPicker.Unfocus();
                        SearchTypePicker.Unfocus();
                        DealerTypePicker.Unfocus();
                        addressEntry.Unfocus();
                        distanceEntry.Unfocus();

                        if (dealerIDChosen == false)
                        {
                            isValid = false;
                            ErrorLabel.Text = "A dealer type must be chosen";
                        }
                        // stateCode stays "N/A" until the state handler stores an ID; on failure
                        // the label reads "A state or province must be selected".
                        if (stateCode.Equals("N/A"))
                        {
                            isValid = false;
                            ErrorLabel.Text = "A state or province must be selected";
                        }

                        if (isValid)
                        {
                            // Hides the state-mode views. The address views are not part of this
                            // mode, so they are left alone.
                            DealerTypePicker.IsVisible = false;
                            SearchTypePicker.IsVisible = false;
                            CountryPicker.IsVisible = false;
                            StatesPicker.IsVisible = false;
                            buttongrid.IsVisible = false;


                            PopupPage popuppage = new PopupPage(false);
                            popuppage.setLabelText("Finding Dealers...", true);
                            await PopupNavigation.Instance.PushAsync(popuppage);

                            // The byState query sends only the dealer type ID and the state ID.
                            DalvotraWebServer dalvotraServerGetDealer = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/dealers/search?search_type=byState&dealer_type_id=" + dealerNumber + "&state_id=" + stateCode + ""));

                            if (dalvotraServerGetDealer.dealers != null)
                            {
                                if (dalvotraServerGetDealer.dealers.Length != 0)
                                {
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }
                                    try
                                    {
                                        // doOnce makes the first dealer's parsed coordinates the
                                        // map center. Example: if the first dealer is at 39.1,
                                        // -84.5, the map centers there, even if the other dealers
                                        // are spread across the state.
                                        bool doOnce = true;

                                        foreach (var item in dalvotraServerGetDealer.dealers)
                                        {

                                            lat = 0;
                                            longitude = 0;

                                            Double.TryParse(item.latitude, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out lat);
                                            Double.TryParse(item.longitude, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out longitude);

                                            var addressString = item.address.Replace(" ", "+") + "+" + item.postal_code.city + "+" + item.postal_code.county.state.code;
                                            var mapUrl = "http://maps.apple.com/?daddr=" + addressString + "&dirflg=d&t=m";
                                            dealerMap.Pins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.SearchResult,
                                                Label = item.name,
                                                Address = item.address + " " + item.postal_code.city + ", " + item.postal_code.county.state.code,
                                                Position = new Position(lat, longitude),
                                                Name = item.name,
                                                Url = mapUrl
                                            });
                                            // DalvotraPins mirrors Pins one to one.
                                            dealerMap.DalvotraPins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.SearchResult,
                                                Label = item.name,
                                                Address = item.address + " " + item.postal_code.city + ", " + item.postal_code.county.state.code,
                                                Position = new Position(lat, longitude),
                                                Name = item.name,
                                                Url = mapUrl
                                            });

                                            if (doOnce)
                                            {
                                                numericLat = lat;
                                                numericLong = longitude;

                                                doOnce = false;
                                            }
                                        }

                                        if ((currentLocation && Device.RuntimePlatform.Equals("iOS")))
                                        {
                                            dealerMap.Pins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.Generic,
                                                Label = "Current Location",
                                                Position = new Position(userLat, userLong),
                                                Name = "User"
                                            });
                                            dealerMap.DalvotraPins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.Generic,
                                                Label = "Current Location",
                                                Position = new Position(userLat, userLong),
                                                Name = "User"
                                            });
                                        }

                                    }
                                    catch
                                    {

                                    }



                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }


                                    // A fixed 500-mile radius is used because the state search has
                                    // no distance input.
                                    MapSpan centerSpan = MapSpan.FromCenterAndRadius(
                                new Position(numericLat, numericLong), Distance.FromMiles(500));

                                    dealerMap.MoveToRegion(centerSpan);

                                    stack.Children.Add(dealerMap);
                                    stack.Children.Add(ContinueButton);

                                    stack.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    stack.VerticalOptions = LayoutOptions.FillAndExpand;
                                    stack.IsVisible = true;
                                    dealerMap.IsVisible = true;
                                }
                                else
                                {
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }

                                    // No matches. The state-mode views come back with the message;
                                    // this mode has no geocoding handler to subscribe again.
                                    ErrorLabel.Text = "No dealers could be found based on your criteria. Please adjust and try again";

                                    ErrorLabel.IsVisible = true;
                                    DealerTypePicker.IsVisible = true;
                                    SearchTypePicker.IsVisible = true;
                                    CountryPicker.IsVisible = true;
                                    StatesPicker.IsVisible = true;
                                    buttongrid.IsVisible = true;

                                }
                            }
                            else
                            {
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch
                                {

                                }

                                ErrorLabel.Text = "There was an issue getting information from the server. Please try again";

                                ErrorLabel.IsVisible = true;
                                DealerTypePicker.IsVisible = true;
                                SearchTypePicker.IsVisible = true;
                                CountryPicker.IsVisible = true;
                                StatesPicker.IsVisible = true;
                                buttongrid.IsVisible = true;

                            }
                        }
                        else
                        {
                            // Validation failed; the message set by the checks above is shown and
                            // the inputs stay as they are.
                            ErrorLabel.IsVisible = true;
                        }

                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                    catch (Exception ex)
                    {
                        // Logs the exception, tries to close the loading popup, shows the
                        // state-mode views again and clears the flag at once. The iOS "Dealer pin
                        // not found" case is handled as in the address branch.
                        Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                        try
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        catch
                        {

                        }

                        DealerTypePicker.IsVisible = true;
                        SearchTypePicker.IsVisible = true;
                        CountryPicker.IsVisible = true;
                        StatesPicker.IsVisible = true;
                        buttongrid.IsVisible = true;
                        ButtonClicked = false;

                        if (App.displayErrorMSG)
                        {
                            if (Device.RuntimePlatform.Equals("iOS"))
                            {
                                if (ex.ToString().Contains("Dealer pin not found"))
                                {
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }

                                    ErrorLabel.Text = "No dealers could be found based on your criteria. Please adjust and try again";

                                    ErrorLabel.IsVisible = true;
                                    DealerTypePicker.IsVisible = true;
                                    SearchTypePicker.IsVisible = true;
                                    CountryPicker.IsVisible = true;
                                    StatesPicker.IsVisible = true;
                                    buttongrid.IsVisible = true;

                                }
                                else
                                {
                                    Console.WriteLine(ex.ToString());
                                    PopupPage popuppage = new PopupPage(true);
                                    popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                    await PopupNavigation.Instance.PushAsync(popuppage);
                                }
                            }
                            else
                            {
                                Console.WriteLine(ex.ToString());
                                PopupPage popuppage = new PopupPage(true);
                                popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                await PopupNavigation.Instance.PushAsync(popuppage);
                            }
                        }
                    }
                }
                else if (!ButtonClicked)
                {
                    // The current-location search. It sends the position that StatsTask stored
                    // instead of a geocoded address, and uses the entered distance as both the
                    // query radius and the map radius.
                    try
                    {
                    ButtonClicked = true;

                    ErrorLabel.IsVisible = false;

                    bool isValid = true;

                    CountryPicker.Unfocus();
                    StatesPicker.Unfocus();
                    SearchTypePicker.Unfocus();
                    DealerTypePicker.Unfocus();
                    addressEntry.Unfocus();
                    distanceEntry.Unfocus();

                    // Only the dealer type and the distance are checked here; the position is not
                    // validated in this branch.
                    if (dealerIDChosen == false)
                    {
                        isValid = false;
                        ErrorLabel.Text = "A dealer type must be chosen";
                    }
                    if (distanceEntry.Text == null || distanceEntry.Text.Length == 0)
                    {
                        isValid = false;
                        ErrorLabel.Text = "A valid distance must be entered";
                    }

                    if (isValid)
                    {
                        double distance = 0;

                        // Parsed for the map radius only; the query sends the text as it was
                        // typed.
                        double.TryParse(distanceEntry.Text, out distance);

                        DealerTypePicker.IsVisible = false;
                        SearchTypePicker.IsVisible = false;
                        addressText.IsVisible = false;
                        addressEntry.IsVisible = false;
                        distanceEntry.IsVisible = false;
                        buttongrid.IsVisible = false;

                        PopupPage popuppage = new PopupPage(false);
                        popuppage.setLabelText("Finding Dealers...", true);
                        await PopupNavigation.Instance.PushAsync(popuppage);

                            // userLat and userLong are doubles converted to text with the invariant
                            // culture, then joined directly into the query.
                            DalvotraWebServer dalvotraServerCurrent = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/dealers/search?search_type=byLocation&dealer_type_id=" + dealerNumber + "&latitude=" + userLat.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&longitude=" + userLong.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&within=" + distanceEntry.Text + ""));

                            if (dalvotraServerCurrent.dealers != null)
                            {
                                if (dalvotraServerCurrent.dealers.Length != 0)
                                {
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }

                                    try
                                    {
                                        foreach (var item in dalvotraServerCurrent.dealers)
                                        {
                                            lat = 0;
                                            longitude = 0;

                                            Double.TryParse(item.latitude, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out lat);
                                            Double.TryParse(item.longitude, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out longitude);

                                            var addressString = item.address.Replace(" ", "+") + "+" + item.postal_code.city + "+" + item.postal_code.county.state.code;
                                            var mapUrl = "http://maps.apple.com/?daddr=" + addressString + "&dirflg=d&t=m";
                                            dealerMap.Pins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.SearchResult,
                                                Label = item.name,
                                                Address = item.address + " " + item.postal_code.city + ", " + item.postal_code.county.state.code,
                                                Position = new Position(lat, longitude),
                                                Name = item.name,
                                                Url = mapUrl
                                            });
                                            // DalvotraPins mirrors Pins one to one.
                                            dealerMap.DalvotraPins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.SearchResult,
                                                Label = item.name,
                                                Address = item.address + " " + item.postal_code.city + ", " + item.postal_code.county.state.code,
                                                Position = new Position(lat, longitude),
                                                Name = item.name,
                                                Url = mapUrl
                                            });
                                        }

                                        // The same iOS-only user pin as in the address branch,
                                        // placed at the stored device position.
                                        if (currentLocation && Device.RuntimePlatform.Equals("iOS"))
                                        {
                                            dealerMap.Pins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.Generic,
                                                Label = "Current Location",
                                                Position = new Position(userLat, userLong),
                                                Name = "User",
                                            });
                                            dealerMap.DalvotraPins.Add(new DalvotraDealerPin
                                            {
                                                Type = PinType.Generic,
                                                Label = "Current Location",
                                                Position = new Position(userLat, userLong),
                                                Name = "User"
                                            });
                                        }
                                    }
                                    catch
                                    {

                                    }

                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }

                                    // Centers on the device position with the entered distance as
                                    // the radius in miles.
                                    MapSpan centerSpan = MapSpan.FromCenterAndRadius(
                                        new Position(userLat, userLong), Distance.FromMiles(distance));

                                    dealerMap.MoveToRegion(centerSpan);

                                    stack.Children.Add(dealerMap);
                                    stack.Children.Add(ContinueButton);

                                    stack.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    stack.VerticalOptions = LayoutOptions.FillAndExpand;

                                    stack.IsVisible = true;
                                    dealerMap.IsVisible = true;
                                }
                                else
                                {
                                    try
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    catch
                                    {

                                    }

                                    // No matches. The inputs are made visible again and the
                                    // message is shown.
                                    ErrorLabel.Text = "No dealers could be found based on your criteria. Please adjust and try again";

                                    ErrorLabel.IsVisible = true;
                                    DealerTypePicker.IsVisible = true;
                                    SearchTypePicker.IsVisible = true;
                                    addressText.IsVisible = true;
                                    addressEntry.IsVisible = true;
                                    distanceEntry.IsVisible = true;
                                    buttongrid.IsVisible = true;

                                }
                            }
                            else
                            {
                                try
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                catch
                                {

                                }

                                // A null dealers array is reported as a server problem, and the
                                // inputs are made visible again.
                                ErrorLabel.Text = "There was an issue getting information from the server. Please try again";

                                ErrorLabel.IsVisible = true;
                                DealerTypePicker.IsVisible = true;
                                SearchTypePicker.IsVisible = true;
                                addressText.IsVisible = true;
                                addressEntry.IsVisible = true;
                                distanceEntry.IsVisible = true;
                                buttongrid.IsVisible = true;

                            }
                        }
                    else
                    {
                        addressEntry.TextChanged += addressEntry_TextChanged;
                        ErrorLabel.IsVisible = true;
                    }

                    // The current-location branch also releases ButtonClicked after 1 second. When
                    // an exception is thrown, the catch below releases the flag.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        ButtonClicked = false;
                        return false;
                    });
                    }
                    catch (Exception ex)
                    {
                        // Logs the exception, tries to close the loading popup, shows the inputs
                        // again and clears the flag at once. Unlike the other two branches, it has
                        // no iOS special case.
                        Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                        try
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        catch
                        {

                        }

                        DealerTypePicker.IsVisible = true;
                        SearchTypePicker.IsVisible = true;
                        addressText.IsVisible = true;
                        addressEntry.IsVisible = true;
                        distanceEntry.IsVisible = true;
                        buttongrid.IsVisible = true;
                        ButtonClicked = false;

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popuppage = new PopupPage(true);
                            popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popuppage);
                        }
                    }
                }
            };

            // Built after Find Dealers' handler is attached, but before any handler can use it. It
            // has one row 50 units high, with Cancel in column 0 and Find Dealers in column 1.
            buttongrid = new Grid { };

            buttongrid.Padding = new Thickness(20, 10, 20, 0);

            buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });

            buttongrid.Children.Add(findBtn, 1, 0);   // (child, column, row)
            buttongrid.Children.Add(cancelBtn, 0, 0);

            // Hidden until a handler has a message to show. It is added to stack in the
            // constructor and is never removed, so it stays just under the header bar.
            ErrorLabel = new Label() { IsVisible = false, TextColor = Color.Red, FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(5, 10, 5, 10) };

            // The map is created hidden and is added to the stack only after a search returns
            // dealers. DalvotraPins has to be set here, because Reset and the search handlers walk
            // over it.
            dealerMap = new DalvotraDealerMap
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                MapType = MapType.Street,
                IsShowingUser = false,
                DalvotraPins = new List<DalvotraDealerPin>()
            };


            // Only the header label, bar and error label are added now. StatsTask adds the two top
            // pickers once the data has loaded.
            stack.Children.Add(textLabel);
            stack.Children.Add(hBar);
            stack.Children.Add(ErrorLabel);

            // StatsTask starts once, 500 ms after construction; the timer callback returns false,
            // so it does not repeat. StatsTask is async void, so the constructor does not wait for
            // it.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                StatsTask(currentLocation);
                return false;
            });
        }

        /// <summary>
        /// Loads dealer types, then countries, then states, each only after the one before it
        /// succeeded, and then the device position if currentLocation is true. On full success the
        /// two top pickers are added to the page and the dealer type picker gets focus. A null list
        /// shows a connection popup and pops the page. The catch logs the exception and still adds
        /// the pickers, with whatever they hold.
        /// </summary>
        async void StatsTask(bool currentLocation)
        {
            try
            {
                // A loading popup. Each exit path below tries to pop it and ignores any exception
                // from the pop.
                PopupPage popuppage = new PopupPage(false);
                popuppage.setLabelText("Initializing...", true);
                await PopupNavigation.Instance.PushAsync(popuppage);

                DalvotraWebServer DealerTypeServerInfo;

                // Each server call goes through the IGetDalvotraServerInformation dependency
                // service and returns a DalvotraWebServer. Only the array that matches the
                // endpoint is read from it, and a null array is treated as a failed call.
                DealerTypeServerInfo = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/dealers/types"));

                if (DealerTypeServerInfo.dealerTypes != null)
                {

                    foreach (var dealertype in DealerTypeServerInfo.dealerTypes)
                    {
                        // A duplicate type name makes Add throw, which jumps to the catch at the
                        // bottom of this method. That catch still adds the pickers, holding
                        // whatever names were loaded before the duplicate.
                        dealerTypeIDDictionary.Add(dealertype.name, dealertype.id);
                    }

                    foreach (string key in dealerTypeIDDictionary.Keys)
                    {
                        DealerTypePicker.Items.Add(key);
                    }

                    DalvotraWebServer CountriesServerInfo;

                    CountriesServerInfo = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/countries"));

                    if (CountriesServerInfo.countries != null)
                    {
                        webServerInfo.countries = CountriesServerInfo.countries;

                        foreach (CountryInformation country in CountriesServerInfo.countries)
                        {
                            // Country names become the keys of countryDictionary, and their
                            // integer IDs are what the country handler later matches against each
                            // state's country.id.
                            countryDictionary.Add(country.name, country.id);
                        }

                        //get states
                        DalvotraWebServer StatesServerInfo;

                        StatesServerInfo = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/states"));

                        if (StatesServerInfo.states != null)
                        {
                            // The country handler reads these states from webServerInfo. Nothing
                            // filters them yet; filtering happens each time a country is chosen.
                            webServerInfo.states = StatesServerInfo.states;

                            // Country names go into the picker only after the states have loaded,
                            // so choosing a country always has a state list to filter.
                            foreach (string key in countryDictionary.Keys)
                            {
                                CountryPicker.Items.Add(key);
                            }

                            //app does not need states till later -- can add states after country has been selected

                            if (currentLocation)
                            {
                                // Waits up to 10 seconds for a position. An exception from this
                                // call goes to the catch below, which still adds the pickers,
                                // without the current-location item.
                                var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));

                                // A position with latitude exactly 0 or longitude exactly 0 is
                                // treated as no fix. Example: latitude 0, longitude 32.6 fails the
                                // test, so the current-location item is not offered.
                                if (position.Longitude != 0 && position.Latitude != 0)
                                {

                                    userLat = position.Latitude;
                                    userLong = position.Longitude;

                                    SearchTypePicker.Items.Add("Use My Current Location");

                                    // Android shows the user through the map's own marker. On iOS
                                    // the search branches add a "Current Location" pin instead.
                                    if (Device.RuntimePlatform.Equals("Android"))
                                    {
                                        dealerMap.IsShowingUser = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                await PopupNavigation.Instance.PopAsync(true);
                            }
                            catch
                            {

                            }

                            // The states could not be loaded: a popup asks the user to check the
                            // connection, and the page is popped.
                            PopupPage popuppage2 = new PopupPage(true);
                            popuppage2.setLabelText("There was an issue communicating with the server. Please check your internet connection and try again.", false);
                            await PopupNavigation.Instance.PushAsync(popuppage2);

                            await Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        try
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        catch
                        {

                        }

                        // The countries could not be loaded; the same connection popup is shown
                        // and the page is popped.
                        PopupPage popuppage2 = new PopupPage(true);
                        popuppage2.setLabelText("There was an issue communicating with the server. Please check your internet connection and try again.", false);
                        await PopupNavigation.Instance.PushAsync(popuppage2);

                        await Navigation.PopAsync();
                    }

                    // Closes the loading popup before the pickers are shown. Any exception from
                    // the pop is ignored.
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {

                    }

                    stack.Children.Add(DealerTypePicker);
                    stack.Children.Add(SearchTypePicker);

                    stack.IsVisible = true;

                    // Gives focus to the dealer type picker, the first choice the user has to
                    // make.
                    DealerTypePicker.Focus();
                }
                else
                {
                    try
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    catch
                    {

                    }

                    // The dealer types could not be loaded, so none of the later requests are
                    // made; a connection popup is shown and the page is popped.
                    PopupPage popuppage2 = new PopupPage(true);
                    popuppage2.setLabelText("There was an issue communicating with the server. Please check your internet connection and try again.", false);
                    await PopupNavigation.Instance.PushAsync(popuppage2);

                    await Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                try
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch
                {

                }

                // The Contains check keeps the pickers from being added twice when the exception
                // comes after they were already added.
                if (!stack.Children.Contains(DealerTypePicker))
                {
                    stack.Children.Add(DealerTypePicker);
                    stack.Children.Add(SearchTypePicker);
                }

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popuppage = new PopupPage(true);
                    popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popuppage);
                }
            }
        }

        /// <summary>
        /// Geocodes the address while it is being typed. A successful lookup writes
        /// numericLat/numericLong (the center of the map) and requestLatitude/requestLongitude (the
        /// query strings). A failed lookup sets the request strings back to "N/A", so an earlier
        /// result is not used.
        /// </summary>
        async void addressEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                lat = 0;
                longitude = 0;

                // Lookups start at 2 characters. Shorter text does no lookup and leaves the stored
                // coordinates and the label as they were.
                if (e.NewTextValue.Length > 1)
                {

                    string query = e.NewTextValue;

                    // Each keystroke from 2 characters on starts its own lookup, and each lookup
                    // writes the shared fields when it finishes.
                    var locations = await Xamarin.Essentials.Geocoding.GetLocationsAsync(query);



                    try
                    {
                        // Only the first match is used. The null-conditional operator turns a null
                        // result into a null location, which takes the failure branch.
                        var location = locations?.FirstOrDefault();

                        if (location != null)
                        {
                            addressText.TextColor = Color.Green;
                            addressText.Text = "Valid Address";

                            Console.WriteLine(
                                $"Latitude: {location.Latitude}, Longitude: {location.Longitude}");

                            // numericLat and numericLong keep the full double values for the map
                            // center; the request fields below hold the same values as text.
                            numericLat = location.Latitude;
                            numericLong = location.Longitude;

                            // These are stored as strings because they are concatenated straight
                            // into the byLocation query. The "N/A" sentinel they start with is
                            // what findBtn checks to reject an address that was never resolved.
                            // They are written with the invariant culture, so the decimal
                            // separator is always a period.
                            requestLongitude = location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            // This is the same invariant conversion as requestLongitude.
                            requestLatitude = location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture);

                            addressText.IsVisible = true;
                            Console.WriteLine("Location Details " + location.ToString());
                        }
                        else
                        {
                            // A lookup with no result changes the label and sets the stored
                            // request coordinates back to "N/A".
                            requestLatitude = "N/A";
                            requestLongitude = "N/A";
                            addressText.TextColor = Color.Red;
                            addressText.Text = "Invalid Address";

                        }
                    }
                    catch (Xamarin.Essentials.FeatureNotSupportedException fnsEx)
                    {
                        // Feature not supported on device
                    }
                    catch (Exception ex)
                    {
                        // Any geocoding error is shown as "Invalid Address". The stored
                        // request coordinates are set back to "N/A".
                        requestLatitude = "N/A";
                        requestLongitude = "N/A";
                        addressText.TextColor = Color.Red;
                        addressText.Text = "Invalid Address";
                        // Handle exception that may have occurred in geocoding

                    }


                }
            }
            catch (Exception ex)
            {
                // Exceptions from outside the inner try, such as from the geocoding call or a null
                // NewTextValue, are logged here. Unlike the inner catch, this does not reset the
                // request coordinates.
                Rollbar.RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popuppage = new PopupPage(true);
                    popuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popuppage);
                }
            }
        }

        /// <summary>
        /// Returning true stops the system from handling the hardware back press; the page pops
        /// itself instead, guarded by ButtonClicked. The pop is started without awaiting it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!ButtonClicked)
            {
                ButtonClicked = true;

                Navigation.PopAsync();
            }

            return true;
        }
    }
}
