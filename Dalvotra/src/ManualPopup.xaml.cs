/*
 * Shows a popup where the user picks a product and opens that product's manual in the browser.
 * Half a second after construction, the product list is fetched on a background thread and loaded
 * into a picker through a dictionary that maps each display name to its model number. Get Manual
 * turns the chosen model number into a manual ID and then into a URL, using two dependency-service
 * calls run in sequence. The `ButtonClicked` flag is shared by all the button handlers to ignore
 * repeated taps. Errors are logged to Rollbar and, when `App.displayErrorMSG` is set, also shown
 * in an error popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rollbar;

namespace Dalvotra
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// When false, the hardware back button closes this popup; when true, back presses are
        /// ignored. The constructor starts it at false.
        /// </summary>
        public bool preventBackButton { get; set; }
        /// <summary>
        /// Set by the picker handler once a selection maps to a model number. Get Manual checks it
        /// before any network call, and no code here resets it.
        /// </summary>
        public bool productIDChosen { get; set; }
        /// <summary>
        /// Set by `OnClicked` before it closes the popup, so further Cancel or Continue taps do
        /// nothing. Get Manual is ignored while it is true, and each Get Manual tap starts a
        /// one-second timer that clears it.
        /// </summary>
        public bool ButtonClicked {get; set;}

        /// <summary>
        /// Model number of the picked product; it is what `GetManualID` receives.
        /// </summary>
        public String productNumber { get; set; }

        public ManualPopup()
        {
            try
            {
                InitializeComponent();
                preventBackButton = false;
                ButtonClicked = false;
                // Maps each picker entry text to a model number. `LoadProducts` fills it and the
                // picker handler reads it. For example, model "A1" with short title "Pump" becomes
                // the key "A1 (Pump)" with the value "A1".
                Dictionary<string, string> productIDDictionary = new Dictionary<string, string>();


                Picker ProductPicker = new Picker
                {
                    Title = "Select Product",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = App.fontSize,
                };

                Button searchButton = new Button
                {
                    Text = "Get Manual",
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10),
                    FontSize=App.fontSize
                };
                Button cancelButton = new Button
                {
                    Text = "Cancel",
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10),
                    FontSize = App.fontSize,
                    IsVisible = true,
                };
                Button ContinueButton = new Button
                {
                    Text = "Continue",
                    BackgroundColor = Color.FromHex("#008bce"),
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10),
                    FontSize = App.fontSize,
                };
                // Only a row is defined, so the columns come from the column indexes passed to
                // `Children.Add`: Cancel goes in column 0 and Get Manual in column 1.
                Grid buttongrid = new Grid
                {
                    Padding = new Thickness(20, 10, 20, 0),
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(50)}
                    },
                };
                buttongrid.Children.Add(searchButton, 1, 0);
                buttongrid.Children.Add(cancelButton, 0, 0);

                Label RetrievingLabel = new Label
                {
                    Text = "Getting products...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                ActivityIndicator RetrievingIndicator = new ActivityIndicator
                {
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Color = DalvotraColors.DalvotraBlue(),
                    IsEnabled = true,
                };

                Label ErrorLabel = new Label
                {
                    Text = "There was an error communicating to the device. Please try again later.",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };
                Label WaitingLabel = new Label
                {
                    Text = "Getting manual for product...",
                    TextColor = Color.FromHex("#565656"),
                    FontSize = App.fontSize,
                    HorizontalOptions = LayoutOptions.Center
                };

                ActivityIndicator activityIndicator = new ActivityIndicator
                {
                    IsRunning = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Color = DalvotraColors.DalvotraBlue(),
                    IsEnabled = true,
                };

                // Continue and Cancel both only close the popup, so they share one handler.
                ContinueButton.Clicked += OnClicked;
                cancelButton.Clicked += OnClicked;

                ProductPicker.SelectedIndexChanged += (sender, e) =>
                {
                    try
                    {
                        // If the selection is cleared, `SelectedIndex` is -1 and indexing throws.
                        // That lands in the catch below, and `productIDChosen` keeps its previous
                        // value.
                        var name = ProductPicker.Items[ProductPicker.SelectedIndex];
                        var number = productIDDictionary[name];
                        productNumber = number;
                        productIDChosen = true;
                    }
                    catch (Exception exception)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine("" + exception.ToString());
                            // The unqualified `PopupPage` here is the app's own type, not the Rg
                            // base class, which this file names in full. The push is not awaited
                            // because this lambda is synchronous.
                            var Popup = new PopupPage(true);
                            Popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            PopupNavigation.Instance.PushAsync(Popup);
                        }
                    }
                };

                searchButton.Clicked += async (sender, e) =>
                {
                    try
                    {
                        if (!ButtonClicked)
                        {
                            if (productIDChosen)
                            {
                                // The picker and buttons are hidden and a waiting label plus
                                // spinner are appended, so the user cannot start a second lookup
                                // while the two calls run.
                                ProductError.IsVisible = false;
                                ProductPicker.IsVisible = false;
                                buttongrid.IsVisible = false;
                                ProductPicker.Unfocus();
                                stack.Children.Add(WaitingLabel);
                                stack.Children.Add(activityIndicator);
                                // `Task.Run` keeps the blocking lookup off the UI thread. The code
                                // after each `await` resumes on the UI thread, which is where it
                                // changes `stack`.
                                OTAUpdate ReceivedProduct = await Task.Run(() =>
                                {
                                    return DependencyService.Get<IOTAUpdate>().GetManualID(productNumber);
                                });

                                // A missing ID is reported as a server error. If the call returns
                                // no object at all, reading `.id` throws and the outer catch
                                // handles it.
                                if (ReceivedProduct.id != null)
                                {
                                    OTAURL url = await Task.Run(() =>
                                    {
                                        return DependencyService.Get<IOTAUpdate>().GetManualURL(ReceivedProduct.id);
                                    });
                                    if (url.url != null)
                                    {
                                        // On success, the progress views are removed and the
                                        // picker and buttons are shown again, so the popup stays
                                        // open for another lookup.
                                        Device.OpenUri(new Uri(url.url));
                                        stack.Children.Remove(WaitingLabel);
                                        stack.Children.Remove(activityIndicator);
                                        ProductPicker.IsVisible = true;
                                        buttongrid.IsVisible = true;
                                    }
                                    else
                                    {
                                        // The waiting views are only hidden, not removed. After
                                        // the error message, Continue becomes the only way forward
                                        // and closes the popup through `OnClicked`.
                                        WaitingLabel.IsVisible = false;
                                        activityIndicator.IsVisible = false;
                                        ErrorLabel.Text = "There is no manual for this product";
                                        stack.Children.Add(ErrorLabel);
                                        stack.Children.Add(ContinueButton);

                                    }
                                }
                                else
                                {
                                        WaitingLabel.IsVisible = false;
                                        activityIndicator.IsVisible = false;
                                        ErrorLabel.Text = "There was an error communicating with the server. Please try again later.";
                                        stack.Children.Add(ErrorLabel);
                                        stack.Children.Add(ContinueButton);
                                }
                                
                            }
                            else
                            {
                                // `ProductError` is defined in the XAML. Nothing is hidden in this
                                // branch, so the user can pick a product and tap again.
                                ProductError.IsVisible = true;
                            }
                            // Returning false makes this a one-shot timer. It runs one second
                            // after each accepted tap, whether or not a lookup happened.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                if(ButtonClicked == true)
                                {
                                    ButtonClicked = false;
                                }
                                return false;
                            });
                        }
                    }
                    catch (Exception exception)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine("" + exception.ToString());
                            var Popup = new PopupPage(true);
                            Popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(Popup);
                        }
                        // This is the same one-second clear as in the normal path, so an exception
                        // does not leave the flag set.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            if (ButtonClicked == true)
                            {
                                ButtonClicked = false;
                            }
                            return false;
                        });
                    }
                };

                // These placeholders show immediately, while the product list is loaded after the
                // delay below.
                stack.Children.Add(RetrievingLabel);
                stack.Children.Add(RetrievingIndicator);

                // The timer fires once after 500 ms. `LoadProducts` is `async void`, so the
                // callback returns false immediately and does not wait for the fetch.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    LoadProducts();
                    return false;
                });

                async void LoadProducts()
                {
                    try
                    {
                        // The server call blocks, so it runs on a worker thread. The result's
                        // `products` list decides which views are shown next.
                        DalvotraWebServer receivedProducts = await Task.Run(() =>
                        {
                            return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.products.example/products?serialized=true&mobile_registrable=true");
                        });

                        if (receivedProducts.products != null)
                        {
                            foreach (ProductInformationClass product in receivedProducts.products)
                            {
                                // Products that build the same display key are skipped, so the
                                // first one wins. Without this check, `Dictionary.Add` would throw
                                // on the duplicate and abort the whole load.
                                if (!productIDDictionary.ContainsKey(product.model_number + " (" + product.short_title + ")"))
                                {
                                    productIDDictionary.Add(product.model_number + " (" + product.short_title + ")", product.model_number);
                                }
                            }
                            // The picker holds only the display keys; the picker handler turns the
                            // chosen key back into a model number through the same dictionary.
                            foreach (var key in productIDDictionary.Keys)
                            {
                                ProductPicker.Items.Add(key);
                            }
                            RetrievingLabel.IsVisible = false;
                            RetrievingIndicator.IsVisible = false;
                            stack.Children.Add(ProductPicker);
                            stack.Children.Add(buttongrid);
                            // The picker and buttons are added only now, so no selection or search
                            // can happen before the list exists. Focusing the picker asks it to
                            // open right away.
                            ProductPicker.Focus();
                        }
                        else
                        {
                            // A missing product list shows the generic device-communication
                            // message, and Continue is the only way to dismiss it.
                            RetrievingLabel.IsVisible = false;
                            RetrievingIndicator.IsVisible = false;
                            stack.Children.Add(ErrorLabel);
                            stack.Children.Add(ContinueButton);
                        }
                    }
                    catch (Exception exception)
                    {
                        RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, exception);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine("" + exception.ToString());
                            var Popup = new PopupPage(true);
                            Popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(Popup);
                        }
                    }
                }

                // The flag is set before the pop begins, so a second tap during the close
                // animation is ignored. Any exception from `PopAsync` is swallowed.
                async void OnClicked(object sender, EventArgs e)
                {
                    if (ButtonClicked == false)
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
                }

            }
            catch (Exception e)
            {
                // This catches failures in building the page or wiring its handlers. The error
                // popup is not awaited because a constructor cannot be async.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, e);
                if (App.displayErrorMSG)
                {
                    Console.WriteLine("" + e.ToString());
                    var Popup = new PopupPage(true);
                    Popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    PopupNavigation.Instance.PushAsync(Popup);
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
        /// Both branches return true, so the platform never performs its own back navigation. The
        /// popup is removed only when `preventBackButton` is false, and that pop is not awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (preventBackButton != true)
            {
                PopupNavigation.Instance.PopAsync();
                return true;
            }
            return true;
        }
    }
}
