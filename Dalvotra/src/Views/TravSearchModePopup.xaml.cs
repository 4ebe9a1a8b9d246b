/*
 * Shows a popup where the user picks a search mode and then a target satellite group. On Accept it
 * writes the matching satellite configuration to the settings page labels and to static fields on
 * TravHomePage and TravAboutPage, then starts a search. The constructor builds every control in
 * code and appends it to stack. Choosing a search mode refills the target picker, and choosing a
 * target maps its text through searchModeDictionary to a Provider that the Accept handler reads.
 * Both buttons share ButtonClicked, so whichever acts first blocks the other. After Accept the
 * form is swapped for a waiting label and spinner, StartSearch runs after one second, and the
 * popup closes three seconds later.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalvotra.Models.Dalvotra.Device.Traveler;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravSearchModePopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Every string added to TargetPicker needs an identical key here, because the lookup in
        /// the target handler uses the indexer, which throws KeyNotFoundException when a key is
        /// missing.
        /// </summary>
        public Dictionary<string, Provider> searchModeDictionary = new Dictionary<string, Provider>();
        /// <summary>
        /// Shared by both buttons as a one-shot latch. Nothing in this class sets it back to false,
        /// so once either button has acted, neither does anything more on this popup instance.
        /// </summary>
        public Boolean ButtonClicked { get; set; }
        /// <summary>
        /// Becomes true the first time a target is picked. Accept ignores taps until then, so a
        /// search mode alone is not enough.
        /// </summary>
        public Boolean optionPicked { get; set; }
        /// <summary>
        /// Holds the Provider of the most recent target picked, and the Accept handler's branch
        /// chain switches on it.
        /// </summary>
        public Provider selectedProvider { get; set; }

        /// <summary>
        /// Kept as fields, not locals, so the Accept handler can remove these same instances from
        /// stack.
        /// </summary>
        Label TargetLabel;
        Picker TargetPicker;
        Label SearchModeLabel;
        Picker SearchModePicker;
        Grid buttongrid;
        Label WaitingLabel;
        ActivityIndicator activityIndicator;

        /// <summary>
        /// The Accept handler captures page and uses it to update ModeLabel and
        /// SatelliteValuesLabel and to call viewModel.StartSearch.
        /// </summary>
        public TravSearchModePopup(TravSettingsPage page)
        {
            // Has to run before anything is added to stack, because the XAML-defined elements are
            // created here.
            InitializeComponent();

            SearchModeLabel = new Label
            {
                Text = "Search Mode",
                Margin = new Thickness(5),
                FontSize = App.fontSize + 2,
                HorizontalOptions = LayoutOptions.Start
               

            };

            SearchModePicker = new Picker
            {
                Title = "Select Search Mode",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 5, 15, 0),
                FontSize = App.fontSize - 2
            };

            // The mode handler compares only against the first text. Any other selection,
            // including the second entry, loads the manual list.
            SearchModePicker.Items.Add("Multi-Satellite Search");
            SearchModePicker.Items.Add("Manual Satellite Search");

            TargetLabel = new Label
            {
                Text = "Target Satellite(s)",
                Margin = new Thickness(5),
                FontSize = App.fontSize + 2,
                HorizontalOptions = LayoutOptions.Start   
            };

            // Starts with no items, and gets its list only once a search mode is selected.
            TargetPicker = new Picker
            {
                Title = "Select Target Satellite(s)",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(15, 5, 15, 0),
                FontSize = App.fontSize - 2

            };

            var acceptButton = new Button
            {
                Text = "Accept",
                TextColor = Color.White,
                FontSize = App.fontSize,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)
              
            };

            var cancelButton = new Button
            {
                Text = "Cancel",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10)

            };

            // Cancel closes the popup without touching the settings page or any static
            // configuration.
            cancelButton.Clicked += async (sender, e) =>
            {
                //avoid double clicking on the button
                if (ButtonClicked == true)
                {
                    return;
                }
                else
                {
                    // The flag is set before the await, so a second tap while the popup is closing
                    // returns at once.
                    ButtonClicked = true;
                }

                try
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                }
                catch { }

            };


            // No column definitions are given, so the grid adds columns as the children name them:
            // Cancel goes in column 0 on the left and Accept in column 1 on the right, in the
            // single row 50 units high.
            buttongrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height=new GridLength(50) }
                },
                Padding = new Thickness(20, 10, 20, 0),
            };

            buttongrid.Children.Add(acceptButton, 1, 0);
            buttongrid.Children.Add(cancelButton, 0, 0);

            // Created here but only added to stack by the Accept handler, once the form has been
            // removed.
            WaitingLabel = new Label
            {
                Text = "Changing the Search Mode...",
                TextColor = Color.FromHex("#565656"),
                FontSize = App.fontSize,
                HorizontalOptions = LayoutOptions.Center

            };

            activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Color = DalvotraColors.DalvotraBlue(),
                IsEnabled = true
            };

            // The order of these calls sets the top-to-bottom layout: mode label and picker, then
            // target label and picker, then buttons.
            stack.Children.Add(SearchModeLabel);
            stack.Children.Add(SearchModePicker);
            stack.Children.Add(TargetLabel);
            stack.Children.Add(TargetPicker);
            stack.Children.Add(buttongrid);

            SearchModePicker.SelectedIndexChanged += delegate
            {
                // SelectedIndex is -1 when nothing is selected, and no list is loaded in that
                // case.
                if (SearchModePicker.SelectedIndex != -1)
                {
                    if (SearchModePicker.SelectedItem.Equals("Multi-Satellite Search"))
                    {
                        // The list is emptied before refilling, so switching modes back and forth
                        // never stacks both lists together.
                        if (TargetPicker.Items.Count > 0)
                        {
                            TargetPicker.Items.Clear();
                        }

                        // Each text must equal one of the multi-satellite keys added to
                        // searchModeDictionary further down, character for character.
                        TargetPicker.Items.Add("DIRECTV SWM3 - SATS 99, 101, 103");
                        TargetPicker.Items.Add("DISH WESTERN ARC - SATS 110, 119, 129");
                        TargetPicker.Items.Add("DISH EASTERN ARC - SATS 61, 72");
                        TargetPicker.Items.Add("BELL TV - SATS 82, 91");
                        TargetPicker.Items.Add("SHAW - SATS 107, 111");
                    }
                    else
                    {
                        if (TargetPicker.Items.Count > 0)
                        {
                            TargetPicker.Items.Clear();
                        }

                        // Manual entries each name one satellite, and each must also exist as a
                        // key in searchModeDictionary.
                        TargetPicker.Items.Add("DISH 61 MANUAL SEARCH");
                        TargetPicker.Items.Add("DISH 72 MANUAL SEARCH");
                        TargetPicker.Items.Add("DISH 77 MANUAL SEARCH");
                        TargetPicker.Items.Add("BELL 82 MANUAL SEARCH");
                        TargetPicker.Items.Add("BELL 91 MANUAL SEARCH");
                        TargetPicker.Items.Add("DIRECTV 101 MANUAL SEARCH");
                        TargetPicker.Items.Add("DISH 110 MANUAL SEARCH");
                        TargetPicker.Items.Add("DISH 119 MANUAL SEARCH");
                        TargetPicker.Items.Add("DISH 129 MANUAL SEARCH");
                    }
                }
            };

            TargetPicker.SelectedIndexChanged += (sender, args) =>
            {
                // Clearing the items can leave SelectedIndex at -1. Skipping that case keeps
                // Items[-1] from being read and leaves optionPicked and selectedProvider as they
                // were.
                if (TargetPicker.SelectedIndex != -1)
                {
                    optionPicked = true;
                    string value;
                    // For example, picking "SHAW - SATS 107, 111" reads that text here, and the
                    // lookup on the next line yields Provider.SHAW.
                    value = TargetPicker.Items[TargetPicker.SelectedIndex];
                    selectedProvider = searchModeDictionary[value];
                }
            };


            // These entries are added after the handlers are attached but still inside the
            // constructor, so they exist before the user can select anything. Dictionary.Add
            // throws ArgumentException on a duplicate key, so every text must be unique.
            searchModeDictionary.Add("DIRECTV SWM3 - SATS 99, 101, 103", Provider.DIRECTV_SWM3);
            searchModeDictionary.Add("DISH WESTERN ARC - SATS 110, 119, 129", Provider.DISH_WESTERN_ARC);
            searchModeDictionary.Add("DISH EASTERN ARC - SATS 61, 72", Provider.DISH_EASTERN_ARC);
            searchModeDictionary.Add("BELL TV - SATS 82, 91", Provider.BELL_TV);
            searchModeDictionary.Add("SHAW - SATS 107, 111", Provider.SHAW);

            //all the manual searches:
            searchModeDictionary.Add("DISH 61 MANUAL SEARCH", Provider.DISH_61_5);
            // These keys correspond one to one with the nine manual items the mode handler adds.
            searchModeDictionary.Add("DISH 72 MANUAL SEARCH", Provider.DISH_72);
            searchModeDictionary.Add("DISH 77 MANUAL SEARCH", Provider.DISH_77);
            searchModeDictionary.Add("BELL 82 MANUAL SEARCH", Provider.BELL_82);
            searchModeDictionary.Add("BELL 91 MANUAL SEARCH", Provider.BELL_91);
            searchModeDictionary.Add("DIRECTV 101 MANUAL SEARCH", Provider.DIRECTV_101);
            searchModeDictionary.Add("DISH 110 MANUAL SEARCH", Provider.DISH_110);
            searchModeDictionary.Add("DISH 119 MANUAL SEARCH", Provider.DISH_119);
            searchModeDictionary.Add("DISH 129 MANUAL SEARCH", Provider.DISH_129);



            // Runs only when a target has been picked and neither button has already acted.
            acceptButton.Clicked += async (sender, e) => {

                //avoid double clicking on the button
                if (optionPicked == true && ButtonClicked == false )
                {
                    // The latch is set before the first await, so a rapid second tap on Accept or
                    // Cancel is ignored.
                    ButtonClicked = true;
                    // The form controls are removed and the waiting label and spinner added, so
                    // the user sees progress during the delays below.
                    stack.Children.Remove(TargetLabel);
                    stack.Children.Remove(TargetPicker);
                    stack.Children.Remove(SearchModeLabel);
                    stack.Children.Remove(SearchModePicker);
                    stack.Children.Remove(buttongrid);
                    stack.Children.Add(WaitingLabel);
                    stack.Children.Add(activityIndicator);
                    // Every Provider in searchModeDictionary has a branch, and each branch sets
                    // four things: the mode text, the satellite text, the static satelliteConfig
                    // and the TravAboutPage string.
                    if (selectedProvider == Provider.BELL_TV)
                    {

                        page.ModeLabel.Text = "Multi-Satellite Search";
                        page.SatelliteValuesLabel.Text = " Bell 82,91";
                        // In two-satellite groups AltTwo is set to 0, and the TravAboutPage string
                        // lists only the two nonzero values ("91, 82"), primary first.
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 91, AltOne = 82, AltTwo = 0 };
                        TravAboutPage.Satellites = "91, 82";

                    }
                    else if (selectedProvider == Provider.DIRECTV_SWM3)
                    {

                        page.ModeLabel.Text = "Multi-Satellite Search";
                        page.SatelliteValuesLabel.Text = " DirecTV 99, 101, 103";
                        // Traced example: DIRECTV_SWM3 gives Primary 101, AltOne 99 and AltTwo
                        // 103, and the about string "101, 99, 103" keeps that primary-first order
                        // even though the label reads "99, 101, 103".
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 101, AltOne = 99, AltTwo = 103 };
                        TravAboutPage.Satellites = "101, 99, 103";

                    }
                    else if (selectedProvider == Provider.DISH_EASTERN_ARC)
                    {
                        page.ModeLabel.Text = "Multi-Satellite Search";
                        page.SatelliteValuesLabel.Text = " Dish 61, 72";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 61, AltOne = 72, AltTwo = 0 };
                        TravAboutPage.Satellites = "61, 72";

                    }
                    else if (selectedProvider == Provider.DISH_WESTERN_ARC)
                    {
                        page.ModeLabel.Text = "Multi-Satellite Search";
                        page.SatelliteValuesLabel.Text = " Dish 110, 119, 129";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 119, AltOne = 110, AltTwo = 129 };
                        TravAboutPage.Satellites = "119, 110, 129";

                    }
                    else if (selectedProvider == Provider.SHAW)
                    {
                        page.ModeLabel.Text = "Multi-Satellite Search";
                        page.SatelliteValuesLabel.Text = " Shaw 107, 111";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 111, AltOne = 107, AltTwo = 0 };
                        TravAboutPage.Satellites = "111, 107";

                    }
                    //manual searches:
                    else if (selectedProvider == Provider.DISH_61_5)
                    {
                        // In manual branches only Primary is nonzero, and unlike the
                        // multi-satellite branches the about string keeps both zeros ("61, 0, 0").
                        page.ModeLabel.Text = "Manual Satellite Search";
                        page.SatelliteValuesLabel.Text = " Dish 61";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 61, AltOne = 0, AltTwo = 0 };
                        TravAboutPage.Satellites = "61, 0, 0";

                    }
                    else if (selectedProvider == Provider.DISH_72)
                    {
                        page.ModeLabel.Text = "Manual Satellite Search";
                        page.SatelliteValuesLabel.Text = " Dish 72";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 72, AltOne = 0, AltTwo = 0 };
                        TravAboutPage.Satellites = "72, 0, 0";

                    }
                    else if (selectedProvider == Provider.DISH_77)
                    {
                        page.ModeLabel.Text = "Manual Satellite Search";
                        page.SatelliteValuesLabel.Text = " Dish 77";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 77, AltOne = 0, AltTwo = 0 };
                        TravAboutPage.Satellites = "77, 0, 0";

                    }
                    else if (selectedProvider == Provider.BELL_82)
                    {
                        page.ModeLabel.Text = "Manual Satellite Search";
                        page.SatelliteValuesLabel.Text = " Bell 82";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 82, AltOne = 0, AltTwo = 0 };
                        TravAboutPage.Satellites = "82, 0, 0";

                    }
                    else if (selectedProvider == Provider.BELL_91)
                    {
                        page.ModeLabel.Text = "Manual Satellite Search";
                        page.SatelliteValuesLabel.Text = " Bell 91";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 91, AltOne = 0, AltTwo = 0 };
                        TravAboutPage.Satellites = "91, 0, 0";

                    }
                    else if (selectedProvider == Provider.DIRECTV_101)
                    {
                        page.ModeLabel.Text = "Manual Satellite Search";
                        page.SatelliteValuesLabel.Text = " DirecTV 101";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 101, AltOne = 0, AltTwo = 0 };
                        TravAboutPage.Satellites = "101, 0, 0";
                    }
                    else if (selectedProvider == Provider.DISH_110)
                    {
                        page.ModeLabel.Text = "Manual Satellite Search";
                        page.SatelliteValuesLabel.Text = " Dish 110";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 110, AltOne = 0, AltTwo = 0 };
                        TravAboutPage.Satellites = "110, 0, 0";
                    }
                    else if (selectedProvider == Provider.DISH_119)
                    {
                        page.ModeLabel.Text = "Manual Satellite Search";
                        page.SatelliteValuesLabel.Text = " Dish 119";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 119, AltOne = 0, AltTwo = 0 };
                        TravAboutPage.Satellites = "119, 0, 0";
                    }
                    else if (selectedProvider == Provider.DISH_129)
                    {
                        page.ModeLabel.Text = "Manual Satellite Search";
                        page.SatelliteValuesLabel.Text = " Dish 129";
                        TravHomePage.satelliteConfig = new SatelliteConfig() { Primary = 129, AltOne = 0, AltTwo = 0 };
                        TravAboutPage.Satellites = "129, 0, 0";
                    }

                    // let the searchmode change:
                    await Task.Delay(TimeSpan.FromSeconds(1d));
                    // This runs one second after the configuration is written, and passes the
                    // static satelliteConfig that the branch chain has just assigned.
                    page.viewModel.StartSearch(TravHomePage.satelliteConfig, null, false, true);

                    // wait 3 seconds minumum:
                    await Task.Delay(TimeSpan.FromSeconds(3d));

                    try
                    {
                        // The popup closes after a further three seconds, so the waiting view
                        // stays on screen for at least four seconds in all after Accept.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                    }
                    catch { }

                }

            };
        }

    }
}
