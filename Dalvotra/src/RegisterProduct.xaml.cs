/*
 * Shows a popup form for registering a product. Half a second after construction it fetches
 * product, retailer and provider lists through dependency-service calls, maps each display label
 * to its server id in local dictionaries, and fills the pickers. Picker handlers copy the chosen
 * ids and the offers answer into a shared RegisterProductClass and set matching flags, which the
 * Accept handler checks along with the serial before sending that object through IRegisterProduct.
 * ButtonClicked blocks repeat submissions and closing during a request. A successful registration
 * sets updateGPS, so closing through Cancel or Continue broadcasts an update message first, and
 * OnSizeAllocated scales field fonts with the page width.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rollbar;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterProduct : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// When true, the hardware back button neither closes the popup nor falls through to
        /// default handling. Nothing in this class assigns it, so it stays false unless a caller
        /// sets it.
        /// </summary>
        public bool preventBackButton { get; set; }
        /// <summary>
        /// The request body is built up field by field. The picker handlers write the ids and the
        /// offers flag, and the Accept handler adds the serial, date, nickname and fixed origin
        /// values just before sending it.
        /// </summary>
        public RegisterProductClass registerProductClass { get; set; }
        /// <summary>
        /// Holds the product, retailer and provider lists last loaded from the server. The pickers
        /// are filled from the dictionaries, not from this object.
        /// </summary>
        public DalvotraWebServer webServerInfo { get; set; }
        /// <summary>
        /// This flag and the two after it become true once the matching picker handler has resolved
        /// a selection to an id. Accept refuses to submit while any of them is false.
        /// </summary>
        public bool productIDChosen { get; set; }
        public bool retailerIDChosen { get; set; }
        public bool providerIDChosen { get; set; }
        public bool GPSChosen { get; set; }
        /// <summary>
        /// Either offers answer sets this, so it records only that the question was answered, not
        /// which answer was given.
        /// </summary>
        public bool OffersChosen { get; set; }
        public string imagePath { get; set; }
        /// <summary>
        /// This is set only after a successful registration. CancelButton_Clicked then sends the
        /// update message before closing.
        /// </summary>
        public bool updateGPS { get; set; }
        /// <summary>
        /// Re-entrancy guard. It is true from the start of an Accept press until one second after
        /// that press finishes, and during that time further Accept, Cancel and Continue presses
        /// are ignored.
        /// </summary>
        public bool ButtonClicked { get; set; }

        /// <summary>
        /// Wires every handler and starts the delayed server load. Any exception here is logged and
        /// the constructor returns early, so handlers registered after the failing line are never
        /// attached.
        /// </summary>
        public RegisterProduct()
        {
            try
            {
                InitializeComponent();
                ButtonClicked = false;
                imagePath = "Dalvotra.images.";
                productIDChosen = false;
                retailerIDChosen = false;
                providerIDChosen = false;
                GPSChosen = false;
                OffersChosen = false;
                updateGPS = false;
                // These maps from display label to server id are captured by the picker handlers
                // and by LoadServerInformation below. The pickers hold only labels, so these maps
                // are how a selection becomes an id.
                var productIDDictionary = new Dictionary<string, int>();
                var retailerIDDictionary = new Dictionary<string, int>();
                var providerIDDictionary = new Dictionary<string, int>();
                webServerInfo = new DalvotraWebServer();
                registerProductClass = new RegisterProductClass();

                // The offers picker has a fixed pair of answers. Its handler compares the
                // selection against the literal "Yes".
                OffersPicker.ItemsSource = new List<string>()
                    {
                        "Yes",
                        "No"
                };

                AcceptButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        // Presses are ignored while a previous one is still running or inside its
                        // one-second cooldown. Only the timers below clear the flag.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;
                            ProductPicker.Unfocus();
                            ProviderPicker.Unfocus();
                            RetailerPicker.Unfocus();
                            OffersPicker.Unfocus();
                            // Every check runs even after one fails, and each failure overwrites
                            // the error text. The label therefore shows the last failing check in
                            // the order product, serial, provider, retailer, offers. For example,
                            // with no product and no retailer chosen it reads the retailer
                            // message.
                            var requirementsMet = true;
                            if (!productIDChosen)
                            {
                                WifiSourceError.Text = "A product must be selected";
                                requirementsMet = false;
                            }
                            // A null or empty serial fails validation, but whitespace-only text
                            // counts as entered.
                            if (SerialEntry.Text != null && SerialEntry.Text.Length > 0)
                            {
                                registerProductClass.serial_number = SerialEntry.Text;
                            }
                            else
                            {
                                WifiSourceError.Text = "A serial number must be entered";
                                requirementsMet = false;
                            }
                            if (!providerIDChosen)
                            {
                                WifiSourceError.Text = "A provider must be selected";
                                requirementsMet = false;
                            }
                            if (!retailerIDChosen)
                            {
                                WifiSourceError.Text = "A retailer must be selected";
                                requirementsMet = false;
                            }
                            // The date is always taken from the picker, so it never fails
                            // validation. ToShortDateString follows the device's current culture,
                            // so the format sent varies by locale.
                            var purchased_at_date = PurchasePicker.Date.ToShortDateString();
                            registerProductClass.purchased_at = purchased_at_date;
                            // The nickname is optional and is assigned only when text is present.
                            // Otherwise the object keeps whatever value it already had.
                            if (MessageEntry.Text != null && MessageEntry.Text.Length > 0)
                            {
                                registerProductClass.nickname = MessageEntry.Text;
                            }
                            if (!OffersChosen)
                            {
                                WifiSourceError.Text = "User must indicate whether they want to recieve promotional offers or not";
                                requirementsMet = false;
                            }
                            // When validation passes, the form is hidden and the loading label and
                            // spinner are shown for the duration of the request.
                            if (requirementsMet)
                            {
                                WifiSourceError.IsVisible = false;
                                registerProductClass.originated_from = "app.dalvotra.example";
                                registerProductClass.qr_code_initiated = "false";
                                grid.IsVisible = false;
                                ContactForm.IsVisible = false;
                                buttongrid.IsVisible = false;
                                Load.Text = "Waiting for a response from the server...";
                                Load.IsVisible = true;
                                activity.IsVisible = true;
                                stack.Padding = new Thickness(20, 20, 20, 20);
                                // Task.Run runs the service call on a worker thread. The await
                                // resumes on the UI context, so the label updates below happen on
                                // the UI thread.
                                var registerProductResult = await Task<RegisterProductErrorMsg>.Run(() => DependencyService.Get<IRegisterProduct>().registerProduct(registerProductClass));
                                // Only the exact message "created" counts as success. Any other
                                // message, including one that differs only in case, goes to the
                                // error branch.
                                if (registerProductResult.message != null && registerProductResult.message.Equals("created"))
                                {
                                    Load.IsVisible = false;
                                    activity.IsVisible = false;
                                    SuccessOrFailureLabel.Text = "Product has been successfully registered!";
                                    SuccessOrFailureLabel.IsVisible = true;
                                    ContinueButton.IsVisible = true;
                                    // Marks that closing this popup must broadcast the update
                                    // message.
                                    updateGPS = true;
                                }
                                else
                                {
                                    // Continue is shown on failure too, so the user can close the
                                    // popup. The form stays hidden in this branch.
                                    Load.IsVisible = false;
                                    activity.IsVisible = false;
                                    ContinueButton.IsVisible = true;
                                    if(registerProductResult.message != null)
                                    {
                                        // Field errors are shown one at a time in priority order:
                                        // serial number, then nickname, then purchase date, each
                                        // by its first entry. If none of them has a first entry,
                                        // the server's general message is shown.
                                        if(registerProductResult.errors != null)
                                        {
                                            if(registerProductResult.errors.serial_number != null && registerProductResult.errors.serial_number[0] != null)
                                            {
                                                SuccessOrFailureLabel.Text = registerProductResult.errors.serial_number[0];
                                                SuccessOrFailureLabel.IsVisible = true;
                                            }
                                            else if (registerProductResult.errors.nickname != null && registerProductResult.errors.nickname[0] != null)
                                            {
                                                SuccessOrFailureLabel.Text = registerProductResult.errors.nickname[0];
                                                SuccessOrFailureLabel.IsVisible = true;
                                            }
                                            else if (registerProductResult.errors.purchased_at != null && registerProductResult.errors.purchased_at[0] != null)
                                            {
                                                SuccessOrFailureLabel.Text = registerProductResult.errors.purchased_at[0];
                                                SuccessOrFailureLabel.IsVisible = true;
                                            }
                                            else
                                            {
                                                SuccessOrFailureLabel.Text = registerProductResult.message;
                                                SuccessOrFailureLabel.IsVisible = true;
                                            }
                                        }
                                        else
                                        {
                                            SuccessOrFailureLabel.Text = registerProductResult.message;
                                            SuccessOrFailureLabel.IsVisible = true;
                                        }
                                    }
                                    else
                                    {
                                        // A null message is treated as no reply at all and is
                                        // shown as a connection problem.
                                        SuccessOrFailureLabel.Text = "There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again";
                                        SuccessOrFailureLabel.IsVisible = true;
                                    }
                                }
                            }
                            else
                            {
                                // Shows the validation message and leaves the form open for
                                // correction.
                                WifiSourceError.IsVisible = true;
                            }
                            // Clears the guard one second after this press finishes, and returning
                            // false makes the timer fire only once. Because this runs after the
                            // awaited request, the guard covers the whole request.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ButtonClicked = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are always reported to Rollbar, but the popup appears only when
                        // App.displayErrorMSG is set. The guard is still cleared afterwards, so
                        // the button works again.
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if(App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.",false);
                            await PopupNavigation.Instance.PushAsync(popup);
                        }
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ButtonClicked = false;
                            return false;
                        });
                    }
                };

                // Cancel and Continue share one handler, so both respect the guard and both send
                // the update message after a success.
                CancelButton.Clicked += CancelButton_Clicked;
                ContinueButton.Clicked += CancelButton_Clicked;
                ProductPicker.SelectedIndexChanged += (sender, e) =>
                {
                    try
                    {
                        // A SelectedIndex of -1 makes the Items lookup throw, and the catch logs
                        // it. The previously chosen id and flag are then left as they were.
                        var selectedProduct = this.ProductPicker.Items[this.ProductPicker.SelectedIndex];
                        // The label is looked up in the map filled by LoadServerInformation. A
                        // label missing from that map throws KeyNotFoundException into the catch.
                        var tempProductID = productIDDictionary[selectedProduct];
                        registerProductClass.product_id = tempProductID.ToString();
                        productIDChosen = true;
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if(App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.",false);
                            PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                };
                RetailerPicker.SelectedIndexChanged += (sender, e) =>
                {
                    try
                    {
                        // Follows the same pattern as the product picker: the label is mapped to
                        // an id through retailerIDDictionary and stored as a string in the
                        // request.
                        var selectedChannelItem = this.RetailerPicker.Items[this.RetailerPicker.SelectedIndex];
                        var tempProductID = retailerIDDictionary[selectedChannelItem];
                        registerProductClass.retailer_id = tempProductID.ToString();
                        retailerIDChosen = true;
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if(App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.",false);
                            PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                };
                ProviderPicker.SelectedIndexChanged += (sender, e) =>
                {
                    try
                    {
                        var selectedChannelItem = this.ProviderPicker.Items[this.ProviderPicker.SelectedIndex];
                        // The provider id comes from providerIDDictionary and is stored as a
                        // string, the same way as the other two pickers.
                        var tempProviderID = providerIDDictionary[selectedChannelItem];
                        registerProductClass.provider_id = tempProviderID.ToString();
                        providerIDChosen = true;
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if(App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.",false);
                            PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                };
                OffersPicker.SelectedIndexChanged += (sender, e) =>
                {
                    try
                    {
                        // "Yes" is sent as "1" and any other choice as "0". Both count as an
                        // answer.
                        if (this.OffersPicker.Items[this.OffersPicker.SelectedIndex].Equals("Yes"))
                        {
                            registerProductClass.receive_offers = "1";
                            OffersChosen = true;
                        }
                        else
                        {
                            registerProductClass.receive_offers = "0";
                            OffersChosen = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if(App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.",false);
                            PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                };

                // Static text uses the app-wide font size, while the field labels and inputs are
                // sized from the page width in OnSizeAllocated.
                Load.FontSize = App.fontSize;
                ContactForm.FontSize = App.fontSize;
                WifiSourceError.FontSize = App.fontSize;
                AcceptButton.FontSize = App.fontSize;
                CancelButton.FontSize = App.fontSize;
                SuccessOrFailureLabel.FontSize = App.fontSize;
                ContinueButton.FontSize = App.fontSize;

                // Loading starts half a second after construction. Device.StartTimer runs the
                // callback on the UI thread, and returning false makes it run once.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    LoadServerInformation();
                    return false;
                });

                // Fetches products, then retailers, then providers, and each fetch runs only if
                // the previous list came back non-null. The pickers are filled and the form
                // revealed only when all three succeed. A null list at any step shows the
                // connection message with Continue.
                async void LoadServerInformation()
                {
                    try
                    {
                        // Each fetch runs on a worker thread. After the await, the code continues
                        // on the UI thread, where the dictionaries and controls are updated.
                        var webServerResult = await Task<DalvotraWebServer>.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/products?serialized=true&mobile_registrable=true"));
                        if (webServerResult.products != null)
                        {
                            webServerInfo.products = webServerResult.products;
                            foreach (var product in webServerResult.products)
                            {
                                // A product label combines the model number and the short title,
                                // so model X1 with title Lamp gives "X1 (Lamp)". When a label
                                // repeats, the first product's id is kept.
                                var productKey = product.model_number + " (" + product.short_title + ")";
                                if (!productIDDictionary.ContainsKey(productKey))
                                {
                                    productIDDictionary.Add(productKey, product.id);
                                }
                            }

                            var webServerResult2 = await Task<DalvotraWebServer>.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/retailers"));
                            if (webServerResult2.retailers != null)
                            {
                                webServerInfo.retailers = webServerResult2.retailers;
                                foreach (var retailer in webServerResult2.retailers)
                                {
                                    // Retailer and provider names are inserted with Add, so a
                                    // repeated name throws and control moves to the catch at the
                                    // end of this method.
                                    retailerIDDictionary.Add(retailer.name, retailer.id);
                                }

                                var webServerResult3 = await Task<DalvotraWebServer>.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/providers"));
                                if (webServerResult3.providers != null)
                                {
                                    webServerInfo.providers = webServerResult3.providers;
                                    foreach (var provider in webServerResult3.providers)
                                    {
                                        providerIDDictionary.Add(provider.name, provider.id);
                                    }

                                    // Picker items come from the dictionary keys, so the pickers
                                    // list exactly the labels that can be resolved back to ids.
                                    foreach (var key in productIDDictionary.Keys)
                                    {
                                        ProductPicker.Items.Add(key);
                                    }

                                    foreach (var key in retailerIDDictionary.Keys)
                                    {
                                        RetailerPicker.Items.Add(key);
                                    }

                                    foreach (var key in providerIDDictionary.Keys)
                                    {
                                        ProviderPicker.Items.Add(key);
                                    }
                                    Load.IsVisible = false;
                                    activity.IsVisible = false;
                                    // Padding goes back from the 20-unit loading layout to 5 units
                                    // for the form.
                                    stack.Padding = new Thickness(5, 5, 5, 5);
                                    ContactForm.IsVisible = true;
                                    grid.IsVisible = true;
                                    buttongrid.IsVisible = true;
                                }
                                else
                                {
                                    Load.IsVisible = false;
                                    activity.IsVisible = false;
                                    SuccessOrFailureLabel.Text = "There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again";
                                    SuccessOrFailureLabel.IsVisible = true;
                                    ContinueButton.IsVisible = true;
                                }
                            }
                            else
                            {
                                Load.IsVisible = false;
                                activity.IsVisible = false;
                                SuccessOrFailureLabel.Text = "There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again";
                                SuccessOrFailureLabel.IsVisible = true;
                                ContinueButton.IsVisible = true;
                            }
                        }
                        else
                        {
                            Load.IsVisible = false;
                            activity.IsVisible = false;
                            SuccessOrFailureLabel.Text = "There was an issue communicating to the Dalvotra Server. Please check your internet connection and try again";
                            SuccessOrFailureLabel.IsVisible = true;
                            ContinueButton.IsVisible = true;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors from any fetch or dictionary insert are logged here. The popup is
                        // shown only when App.displayErrorMSG is set.
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                        if(App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            var popup = new PopupPage(true);
                            popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.",false);
                            await PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                }

                // Star widths split the grid's width in the ratio 0.2 : 0.05 : 0.75. At 400 units
                // wide, ignoring column spacing, the columns are 80, 20 and 300.
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.05, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(0.75, GridUnitType.Star) });

                // The seven fixed-height rows total 450 units, and the 100-unit rows are twice the
                // height of the others.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) }); // Product
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) }); // Retailer
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            }
            catch (Exception ex)
            {
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    var popup = new PopupPage(true);
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(popup);
                }
                return;
            }
        }
        /// <summary>
        /// Closes the popup for both Cancel and Continue, but not while the Accept guard is set.
        /// After a successful registration it first posts, on the main thread, an
        /// UpdateGPSDevicePage message to MessagingCenter with the key "UpdateGPSDevicePage".
        /// Subscribers listening for that sender type and key are notified.
        /// </summary>
        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            if (!ButtonClicked)
            {
                if (updateGPS)
                {
                    UpdateGPSDevicePage message = new UpdateGPSDevicePage()
                    {
                        message = "update"
                    };
                    Device.BeginInvokeOnMainThread(() => {
                        MessagingCenter.Send(message, "UpdateGPSDevicePage");
                    });
                }
                try
                {
                    // Pops the top popup with animation. Any exception from the pop is ignored, so
                    // this handler does not throw to its caller.
                    await PopupNavigation.Instance.PopAsync(true);
                }
                catch
                {

                }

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
        /// Always returns true, so the platform never runs its own back handling, and the popup
        /// closes only when preventBackButton is false. The pop is not awaited, and any exception
        /// from starting it is ignored.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!preventBackButton)
            {
                try
                {
                    PopupNavigation.Instance.PopAsync(true);
                }
                catch
                {

                }
                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Each size change resets the field text sizes to width × 0.125 / 3, which is width / 24.
        /// A page 360 units wide gives a size of 15. Height is not used.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            ProductLabel.FontSize = width * 0.125 / 3.0;
            ProductAsterik.FontSize = width * 0.125 / 3.0;
            ProductPicker.FontSize = width * 0.125 / 3.0;
            SerialLabel.FontSize = width * 0.125 / 3.0;
            SerialAsterik.FontSize = width * 0.125 / 3.0;
            SerialEntry.FontSize = width * 0.125 / 3.0;
            ProviderLabel.FontSize = width * 0.125 / 3.0;
            ProviderPicker.FontSize = width * 0.125 / 3.0;
            ProviderAsterik.FontSize = width * 0.125 / 3.0;
            RetailerLabel.FontSize = width * 0.125 / 3.0;
            RetailerAsterik.FontSize = width * 0.125 / 3.0;
            RetailerPicker.FontSize = width * 0.125 / 3.0;
            MessageLabel.FontSize = width * 0.125 / 3.0;
            MessageEntry.FontSize = width * 0.125 / 3.0;
            OffersLabel.FontSize = width * 0.125 / 3.0;
            OffersAsterik.FontSize = width * 0.125 / 3.0;
            OffersPicker.FontSize = width * 0.125 / 3.0;
            PurchaseLabel.FontSize = width * 0.125 / 3.0;
            PurchasePicker.FontSize = width * 0.125 / 3.0;
            PurchaseAsterik.FontSize = width * 0.125 / 3.0;
        }
    }
}
