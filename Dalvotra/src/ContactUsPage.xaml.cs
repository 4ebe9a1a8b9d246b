/*
 * Shows a popup contact form that loads country, state and product-category lists from the server,
 * checks what the user typed and sends a support request through a platform service. The
 * constructor wires every handler and schedules AddLists to run once after half a second. On
 * success AddLists fills the pickers and reveals the form. The pickers write their chosen ids into
 * the shared supportRequest, and the country picker rebuilds the state list from
 * webServerInfo.states, which AddLists fills. The accept handler copies the text fields into the
 * same supportRequest, sends it off the UI thread and swaps the form for a result label and a
 * Continue button, while ButtonClicked guards the accept, cancel and continue buttons.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUsPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public string imagePath { get; set; }
        /// <summary>
        /// When true, the hardware back button does nothing; when false, which is its default, back
        /// pops this popup. Either way the press is reported as handled.
        /// </summary>
        public bool preventBackButton { get; set; }
        /// <summary>
        /// Request built up across handlers: the state and product pickers set their ids, the
        /// accept handler sets the text fields, and the whole object is then sent.
        /// </summary>
        public SupportRequestWebServer supportRequest { get; set; }
        /// <summary>
        /// Holds the lists fetched by AddLists; the country handler reads its states to fill the
        /// state picker.
        /// </summary>
        public DalvotraWebServer webServerInfo { get; set; }
        /// <summary>
        /// Server id of the chosen country, used to filter which states are offered.
        /// </summary>
        public int countryCode { get; set; }
        /// <summary>
        /// Set true only by the product picker handler; the accept handler refuses to send while it
        /// is false.
        /// </summary>
        public bool productTypeChosen { get; set; }
        /// <summary>
        /// True once the state picker has been filled, telling the country handler to remove the
        /// previous names before adding new ones.
        /// </summary>
        public bool statesadded { get; set; }
        /// <summary>
        /// Shared guard: the accept handler sets it while handling a press, and cancel and continue
        /// do nothing while it is set.
        /// </summary>
        public bool ButtonClicked { get; set; }

        public ContactUsPage(ConnectInformation connectInformation, string filePath)
        {
            try
            {
                InitializeComponent();
                imagePath = "Dalvotra.images.";
                ButtonClicked = false;
                // The three maps go from display name to server id. They are locals captured by
                // the handler lambdas and passed to AddLists, so every handler works on the same
                // instances; statesDictionary is even reassigned inside the country handler and
                // the state handler then sees the new map.
                Dictionary<string, int> countryDictionary = new Dictionary<string, int>();
                Dictionary<string, int> statesDictionary = new Dictionary<string, int>();
                Dictionary<string, int> productDictionary = new Dictionary<string, int>();
                webServerInfo = new DalvotraWebServer();
                supportRequest = new SupportRequestWebServer();
                productTypeChosen = false;
                statesadded = false;
                AcceptButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Ignore presses while a previous one is still being handled; the flag is
                        // cleared by a one-second timer started only after validation or the
                        // server call has finished.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            // Every check runs even after one fails, and each failure overwrites
                            // the same error label, so the text shown comes from the last failing
                            // check in this order.
                            bool checkFlag = true;
                            // A null Text means the entry was never touched; the name needs at
                            // least 3 characters.
                            if (NameEntry.Text != null && NameEntry.Text.Length > 2)
                            {
                                supportRequest.name = NameEntry.Text;
                            }
                            else
                            {
                                WifiSourceError.Text = ("Name is required and must be greater than 2 characters");
                                checkFlag = false;
                            }
                            if (EmailEntry.Text != null && EmailEntry.Text.Length > 3 && EmailEntry.Text.Contains("@") &&
                                EmailEntry.Text.Contains("."))
                            {
                                supportRequest.email = EmailEntry.Text;
                            }
                            else
                            {
                                WifiSourceError.Text = ("A valid email address is required");
                                checkFlag = false;
                            }
                            // Only the length is checked, 7 to 15 characters inclusive, so any
                            // characters are accepted.
                            if (PhoneEntry.Text != null && PhoneEntry.Text.Length >= 7 && PhoneEntry.Text.Length <= 15)
                            {
                                supportRequest.phone = PhoneEntry.Text;
                            }
                            else
                            {
                                WifiSourceError.Text = ("A valid phone number is required");
                                checkFlag = false;
                            }
                            if (!productTypeChosen)
                            {
                                WifiSourceError.Text = ("A product category must be selected");
                                checkFlag = false;
                            }
                            if (MessageEntry.Text != null && MessageEntry.Text.Length > 5)
                            {
                                // When device details are known, model, serial number, MAC address
                                // and firmware are appended to the message so support receives
                                // them with the request; for example "Hello!" becomes "Hello!
                                // Model: ..." followed by the rest.
                                if (connectInformation.model != null && connectInformation.board != null)
                                {
                                    supportRequest.message = MessageEntry.Text + " Model: " + connectInformation.model + " Serial No: " + connectInformation.board.serial_no
                                       + " Mac Address: " + connectInformation.board.macaddr + " Software Version: " + connectInformation.board.firmware;
                                }
                                else
                                {
                                    supportRequest.message = MessageEntry.Text;
                                }
                            }
                            else
                            {
                                WifiSourceError.Text = ("A message greater than 5 characters is required");
                                checkFlag = false;
                            }
                            // Address fields are optional: text shorter than 2 characters leaves
                            // whatever value supportRequest already holds instead of failing
                            // validation.
                            if (StreetEntry.Text != null && StreetEntry.Text.Length > 1)
                            {
                                supportRequest.street = StreetEntry.Text;
                            }
                            if (CityEntry.Text != null && CityEntry.Text.Length > 1)
                            {
                                supportRequest.city = CityEntry.Text;
                            }
                            if (PostelEntry.Text != null && PostelEntry.Text.Length > 1)
                            {
                                supportRequest.postal_code = PostelEntry.Text;
                            }
                            if (checkFlag)
                            {
                                WifiSourceError.IsVisible = false;
                                // Tags the request with where it came from before sending.
                                supportRequest.originated_from = "app.dalvotra.example";
                                // Hide the form and buttons and show the spinner so the user sees
                                // that the request is in flight.
                                grid.IsVisible = false;
                                buttongrid.IsVisible = false;
                                ContactForm.IsVisible = false;
                                Load.Text = ("Waiting for a response from the server...");
                                Load.IsVisible = true;
                                activity.IsVisible = true;
                                stack.Padding = new Thickness(20, 20, 20, 20);
                                string answer = ("");
                                // The platform service returns its answer synchronously, so it
                                // runs on a worker thread; after the await, the label updates run
                                // back on the UI thread.
                                answer = await Task.Run(() =>
                                {
                                    return DependencyService.Get<IContactUs>().ContactUsRequest(supportRequest, filePath, connectInformation);
                                });

                                // Only the exact string "success" counts; any other answer shows
                                // the failure text, and a null answer throws and ends in the
                                // catch, which shows the same text because the spinner is still
                                // visible.
                                if (answer.Equals("success"))
                                {
                                    Load.IsVisible = false;
                                    activity.IsVisible = false;
                                    SuccessOrFailureLabel.Text = ("Your request has been received! You should expect an email confirming that Dalvotra has received your request.");
                                    SuccessOrFailureLabel.IsVisible = true;
                                    ContinueButton.IsVisible = true;
                                }
                                else
                                {
                                    Load.IsVisible = false;
                                    activity.IsVisible = false;
                                    SuccessOrFailureLabel.Text = ("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again");
                                    SuccessOrFailureLabel.IsVisible = true;
                                    ContinueButton.IsVisible = true;
                                }

                            }
                            else
                            {
                                WifiSourceError.IsVisible = true;
                            }
                            // One-shot timer, since returning false stops it, that re-enables the
                            // buttons a second after handling ends.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are always logged to Rollbar; the popup and console output appear
                        // only when App.displayErrorMSG is set.
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popUp = new PopupPage(true);
                            popUp.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(popUp);
                        }
                        // A visible spinner means the form had already been swapped out, so the
                        // user gets the failure text and the Continue button instead of a blank
                        // popup.
                        if (activity.IsVisible)
                        {
                            Load.IsVisible = false;
                            activity.IsVisible = false;
                            SuccessOrFailureLabel.Text = ("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again");
                            SuccessOrFailureLabel.IsVisible = true;
                            ContinueButton.IsVisible = true;
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };
                // After a result, Continue reuses the cancel handler to close the popups.
                CancelButton.Clicked += CancelButton_Clicked;
                ContinueButton.Clicked += CancelButton_Clicked;

                CountryPicker.SelectedIndexChanged += (sender, e) =>
                {
                    try
                    {
                        // Clearing the selection first fires the state handler with index -1,
                        // which it ignores, so no lookup runs against the map being rebuilt.
                        StatePicker.SelectedIndex = -1;
                        var selection = CountryPicker.Items[CountryPicker.SelectedIndex];
                        countryCode = countryDictionary[selection];
                        if (statesadded)
                        {
                            // Keys still belongs to the old map after the variable is pointed at a
                            // new one, so the loop removes exactly the names added for the
                            // previous country.
                            var dictionaryKeys = statesDictionary.Keys;
                            statesDictionary = new Dictionary<string, int>();
                            foreach (var key in dictionaryKeys)
                            {
                                StatePicker.Items.Remove(key);
                            }
                        }
                        // Keeps only states of the chosen country; for example with countryCode 3
                        // only states whose country.id is 3 are added. A repeated state name
                        // within one country makes Add throw, which ends in the catch.
                        foreach (StateInformation state in webServerInfo.states)
                        {
                            if (state.country.id == countryCode)
                            {
                                statesDictionary.Add(state.name, state.id);
                            }
                        }
                        // The picker is filled and shown only after the map is complete, so every
                        // name it offers has an id to look up.
                        statesadded = true;
                        foreach (string state in statesDictionary.Keys)
                        {
                            StatePicker.Items.Add(state);
                        }
                        StatePicker.IsVisible = true;
                        StateLabel.IsVisible = true;

                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popUp = new PopupPage(true);
                            popUp.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popUp);
                        }
                    }
                };
                StatePicker.SelectedIndexChanged += (sender, e) =>
                {
                    try
                    {
                        // Index -1 comes from the country handler clearing the selection; there is
                        // nothing to store then.
                        if(StatePicker.SelectedIndex != -1)
                        {
                            var selection = StatePicker.Items[StatePicker.SelectedIndex];
                            int stateId = statesDictionary[selection];
                            // Ids are sent as strings, so the int from the map is converted here.
                            supportRequest.state_id = stateId.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popUp = new PopupPage(true);
                            popUp.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popUp);
                        }
                    }
                };
                ProductPicker.SelectedIndexChanged += (sender, e) =>
                {
                    try
                    {
                        // Looks up the id by the displayed name and marks the product requirement
                        // of the accept handler as met.
                        var selection = ProductPicker.Items[ProductPicker.SelectedIndex];
                        int stateId = productDictionary[selection];
                        supportRequest.contact_product_category_id = stateId.ToString();
                        productTypeChosen = true;
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popUp = new PopupPage(true);
                            popUp.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(popUp);
                        }
                    }
                };
                // Loading is delayed by half a second and runs once; the timer returns false so it
                // never repeats.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    AddLists(countryDictionary, productDictionary);
                    return false;
                });
                // Column widths are star ratios .25 : .05 : .7, so with 400 units of available
                // width they get 100, 20 and 280.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.25, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.05, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.7, GridUnitType.Star) });
                // Ten fixed rows follow: nine of 50 units and a last one of 100.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
            }
            catch (Exception ex)
            {
                // A failure while wiring the page is logged and, if enabled, shown in a popup; the
                // push is not awaited because a constructor cannot await.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popUp = new PopupPage(true);
                    popUp.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(popUp);
                }
            }
        }
        /// <summary>
        /// Fetches the three lists and fills the pickers; the maps are the ones captured by the
        /// constructor's handlers, so filling them here makes the lookups in those handlers work.
        /// </summary>
        private async void AddLists(Dictionary<string, int> countryDictionary, Dictionary<string, int> productDictionary)
        {
            try
            {
                // The three lists are fetched one after another, each only if the previous one
                // came back non-null; a null list at any step stops the chain and shows the
                // failure text with the Continue button.
                DalvotraWebServer temp = await Task.Run(() =>
                {
                    return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/countries");
                });
                if (temp.countries != null)
                {
                    webServerInfo.countries = temp.countries;
                    foreach (CountryInformation countryInfo in webServerInfo.countries)
                    {
                        // The country map is filled now, but the picker receives the names only
                        // after all three fetches succeed. A repeated country name makes Add
                        // throw, which ends in the catch.
                        countryDictionary.Add(countryInfo.name, countryInfo.id);

                    }
                    DalvotraWebServer temp2 = await Task.Run(() =>
                    {
                        return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/states");
                    });
                    if (temp2.states != null)
                    {
                        webServerInfo.states = temp2.states;
                        DalvotraWebServer temp3 = await Task.Run(() =>
                        {
                            return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/contacts/product-categories");
                        });

                        if (temp3.productCategories != null)
                        {
                            webServerInfo.productCategories = temp3.productCategories;
                            foreach (ProductCategoryInformation prodType in webServerInfo.productCategories)
                            {
                                productDictionary.Add(prodType.name, prodType.id);
                            }
                            // Both pickers are filled only at this point, so a country can't be
                            // chosen before webServerInfo.states exists for the country handler to
                            // read.
                            foreach (string productOption in productDictionary.Keys)
                            {
                                ProductPicker.Items.Add(productOption);
                            }
                            foreach (string countryOption in countryDictionary.Keys)
                            {
                                CountryPicker.Items.Add(countryOption);
                            }
                            // Swap the spinner for the form and shrink the padding that the
                            // loading view used.
                            Load.IsVisible = false;
                            activity.IsVisible = false;
                            stack.Padding = new Thickness(5, 5, 5, 5);
                            ContactForm.IsVisible = true;
                            grid.IsVisible = true;
                            buttongrid.IsVisible = true;

                        }
                        else
                        {
                            Load.IsVisible = false;
                            activity.IsVisible = false;
                            SuccessOrFailureLabel.Text = ("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again");
                            SuccessOrFailureLabel.IsVisible = true;
                            ContinueButton.IsVisible = true;
                        }
                    }
                    else
                    {
                        Load.IsVisible = false;
                        activity.IsVisible = false;
                        SuccessOrFailureLabel.Text = ("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again");
                        SuccessOrFailureLabel.IsVisible = true;
                        ContinueButton.IsVisible = true;
                    }
                }
                else
                {
                    Load.IsVisible = false;
                    activity.IsVisible = false;
                    SuccessOrFailureLabel.Text = ("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again");
                    SuccessOrFailureLabel.IsVisible = true;
                    ContinueButton.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Unlike the accept handler's catch, this one always shows the failure text,
                // because the form is not yet usable if loading broke off.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    PopupPage popUp = new PopupPage(true);
                    popUp.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(popUp);
                }
                Load.IsVisible = false;
                activity.IsVisible = false;
                SuccessOrFailureLabel.Text = ("There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again");
                SuccessOrFailureLabel.IsVisible = true;
                ContinueButton.IsVisible = true;
            }

        }
        /// <summary>
        /// Closes every popup on the stack, not just this one, with animation. It does nothing
        /// while ButtonClicked is set, so Cancel and Continue are ignored during a send and for a
        /// second after it.
        /// </summary>
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                // The pop is started without being awaited, because this handler is synchronous.
                PopupNavigation.Instance.PopAllAsync(true);
            }

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Handles the hardware back button for this popup.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!preventBackButton)
            {
                try
                {
                    // Errors from the pop are swallowed so a back press never surfaces an
                    // exception.
                    PopupNavigation.Instance.PopAsync(true);
                }
                catch
                {

                }
                // Returning true marks the press as handled, so the platform never performs its
                // own back navigation from this page.
                return true;
            }
            return true;
        }

        /// <summary>
        /// Scales the text with the page width and is called again whenever the size changes, for
        /// example on rotation.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Every label, entry and picker gets the same size, width × 0.125 / 3, one
            // twenty-fourth of the width; for example a width of 360 gives 15.
            StreetLabel.FontSize = width * 0.125 / 3;
            StreetEntry.FontSize = width * 0.125 / 3;
            CityEntry.FontSize = width * 0.125 / 3;
            CiyLabel.FontSize = width * 0.125 / 3;
            CountryLabel.FontSize = width * 0.125 / 3;
            CountryPicker.FontSize = width * 0.125 / 3;
            StateLabel.FontSize = width * 0.125 / 3;
            StatePicker.FontSize = width * 0.125 / 3;
            PostelEntry.FontSize = width * 0.125 / 3;
            PostelLabel.FontSize = width * 0.125 / 3;
            ProductLabel.FontSize = width * 0.125 / 3;
            ProductPicker.FontSize = width * 0.125 / 3;
            MessageLabel.FontSize = width * 0.125 / 3;
            MessageEntry.FontSize = width * 0.125 / 3;
            EmailLabel.FontSize = width * 0.125 / 3;
            EmailEntry.FontSize = width * 0.125 / 3;
            NameLabel.FontSize = width * 0.125 / 3;
            NameEntry.FontSize = width * 0.125 / 3;
            PhoneLabel.FontSize = width * 0.125 / 3;
            PhoneEntry.FontSize = width * 0.125 / 3;


        }
    }
}
