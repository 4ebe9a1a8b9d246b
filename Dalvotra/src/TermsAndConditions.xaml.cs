/*
 * Shows a page with privacy and terms text, an Accept and a Decline image button, and two tappable
 * "here" labels. The constructor fills labels declared in the XAML, places a logo and the two
 * buttons into grids, and wires the tap handlers. Accept records acceptance in the application
 * properties and pushes the login start page. Decline shows a notice popup, and both buttons share
 * the ButtonClicked guard. The two "here" labels share one handler, which checks connectivity
 * through DoIHaveInternet, asks a platform service for a policy URL and opens it, while each
 * failure path logs to Rollbar and shows an error popup when App.displayErrorMSG is set.
 */
using Xamarin.Essentials;
using Plugin.Clipboard;
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using System.Net.Mail;
using Xamarin.Forms.Xaml;
using Rollbar;
using Dalvotra.Views;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Newtonsoft.Json;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditions : ContentPage
    {
        /// <summary>
        /// Guard shared by the Accept and Decline handlers, true while one of them is acting.
        /// Accept sets it and never clears it, so after a successful accept neither button responds
        /// again on this page instance.
        /// </summary>
        public bool ButtonClicked { get; set; }
        /// <summary>
        /// Prefix for embedded resource names. ImageSource.FromResource needs the full resource
        /// name, so each image file name is appended to this value, as in imagePath +
        /// "WLogoWhite.png".
        /// </summary>
        public string imagePath { get; set; }
        public TermsAndConditions()
        {
            try
            {
                // Must run first because it creates the XAML-declared labels and grids that every
                // later line writes to. If it throws, control jumps to the outer catch and the
                // page is left without any tap handlers.
                InitializeComponent();

                //This just in case the popup page somehow got behind this page.
                try
                {
                    PopupNavigation.Instance.PopAsync();
                }
                catch (Exception e)
                {
                    //do nothing.
                }

                ButtonClicked = false;

                // Assigned before the three images below are built, since each of them reads this
                // prefix.
                imagePath = "Dalvotra.images.";

                BackgroundImage = "Background960x1440.png";

                Image logo = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1
                };

                Image acceptbutton = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "AcceptButton.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center
                };

                // Decline uses AspectFill while Accept uses AspectFit, so the Decline image fills
                // its whole cell and may be cropped, whereas Accept keeps its full image inside
                // the cell.
                Image declinebutton = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "DeclineButton.png"),
                    Aspect = Aspect.AspectFill,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Center
                };

                // A verbatim string in which the doubled quote stands for one double-quote
                // character; it wraps the defined terms in the label texts below.
                string quotation = @"""";
                this.paragraph.Text = "Dalvotra Company and its affiliates, successors and assigns (" + quotation + "Dalvotra Company" + quotation + ", " + quotation + "us" + quotation + ", " + quotation + "our" + quotation + " or " + quotation + "we" + quotation + ") want you to be familiar with how we collect, use and disclose information from and about you because we understand you are concerned about your privacy. This Privacy Policy discloses the privacy practices of our websites, whether accessed through a computer, tablet, smartphone or other device (individually or collectively, " + quotation + "Device" + quotation + " or " + quotation + "Devices" + quotation + "), and our mobile applications. ";

                this.paragraph1.Text = "Please read this policy carefully to understand our policies and practices regarding your information and how we will treat it. By using our websites, mobile sites, and mobile applications (" + quotation + "Services" + quotation + ") you agree to this policy. This policy may change from time to time. Your continued use of our Services after we make changes is deemed to be acceptance of those changes, so please check the policy periodically for updates.";

                this.paragraph2.Text = "Please review the full Privacy Policy ";

                // The text of this label and of paragraph10 is what the user taps to open a policy
                // page; both get the shared recognizer at the end of the constructor.
                this.paragraph3.Text = "here";

                this.paragraph6.Text = "This Agreement contains the terms and conditions that govern your use of the www.dalvotra.example website and mobile apps (collectively the " + quotation + "Site" + quotation + "). If you do not wish to be bound by this Agreement after you have read it, please leave the Site. This Site is registered to Dalvotra Company (" + quotation + "Dalvotra" + quotation + " and hosted and operated by Dalvotra Company collectively, " + quotation + "we," + quotation + " " + quotation + "us," + quotation + " or " + quotation + "our" + quotation + ").";
                this.paragraph7.Text = "BY CLICKING THE " + quotation + "ACCEPT" + quotation + " BUTTON OR BY ACCESSING, VISITING, BROWSING, USING, OR ATTEMPTING TO INTERACT WITH ANY PART OF THIS SITE, YOU AGREE THAT YOU HAVE READ, UNDERSTAND, AND AGREE TO BE BOUND BY THIS AGREEMENT. IF YOU DO NOT AGREE TO BE BOUND BY THIS AGREEMENT, DO NOT ACCESS OR USE ANY PART OF THIS SITE.";
                this.paragraph8.Text = "WE RESERVE THE RIGHT, FROM TIME TO TIME, WITH OR WITHOUT NOTICE TO YOU, TO MAKE CHANGES TO THIS AGREEMENT IN OUR SOLE DISCRETION. CONTINUED USE OF ANY PART OF THIS SITE CONSTITUTES YOUR ACCEPTANCE OF SUCH CHANGES. THE MOST CURRENT VERSION OF THIS AGREEMENT, WHICH SUPERSEDES ALL PREVIOUS VERSIONS, CAN BE REVIEWED BY CLICKING ON THE " + quotation + "TERMS OF USE" + quotation + " HYPERLINK LOCATED AT THE BOTTOM OF THE HOMEPAGE ON THE SITE.";

                this.paragraph9.Text = "Please review the full Terms of Use ";

                this.paragraph10.Text = "here";

                // A single recognizer instance is attached to both "here" labels, and the handler
                // tells them apart by its sender argument.
                var privacyGestureRecognizer = new TapGestureRecognizer();
                privacyGestureRecognizer.Tapped += PrivacyGestureRecognizer_Tapped;

                // The bar gets one fixed 45-unit row, and the logo sits in column 0, pushed to the
                // right edge by its End horizontal option.
                bargrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
                bargrid.Children.Add(logo, 0, 0);
                bargrid.BackgroundColor = Color.FromHex("#6D6E71");

                // A star-sized row takes a share of the space left after fixed and auto rows, in
                // proportion to the other star rows of termsgrid; 0.45 is its weight in that
                // split.
                termsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.45, GridUnitType.Star) });

                buttongrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                // Accept goes in column 1 and Decline in column 0, so Decline is placed to the
                // left of Accept in a 30-unit row.
                buttongrid.Children.Add(acceptbutton, 1, 0);
                buttongrid.Children.Add(declinebutton, 0, 0);

                TapGestureRecognizer accept = new TapGestureRecognizer();
                accept.Tapped += async (object sender, EventArgs e) =>
                {

                    try
                    {

                        // ButtonClicked is one guard for both buttons, so a tap on either button
                        // blocks both until Decline's notice has been shown.
                        if (!ButtonClicked)
                        {
                            ButtonClicked = true;

                            // Turns on the master-detail swipe gesture once the terms are
                            // accepted.
                            App.MasterDetailPage.IsGestureEnabled = true;
                            LoginInformation termsLogin = new LoginInformation("accepted");
                            // Application.Current.Properties is an app-wide dictionary, so the
                            // _password value of a LoginInformation built from "accepted" becomes
                            // readable under the "terms" key by any page that looks it up.
                            Application.Current.Properties["terms"] = termsLogin._password;
                            // The login page is pushed onto the detail page's navigation stack, so
                            // this page stays beneath it rather than being replaced.
                            await App.MasterDetailPage.Detail.Navigation.PushAsync(new LoginStartUp());

                        }
                        
                    }
                    catch (Exception ex)
                    {
                        // Errors are always logged; the error popup appears only when
                        // App.displayErrorMSG is true.
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);

                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());

                            //display error message
                            PopupPage errorpopuppage = new PopupPage(true);
                            errorpopuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await PopupNavigation.Instance.PushAsync(errorpopuppage, true);
                        }
                    }
                };

                TapGestureRecognizer decline = new TapGestureRecognizer();
                decline.Tapped += async (object sender, EventArgs e) =>
                {
                    // Decline sets the same guard that Accept checks, so a second tap cannot stack
                    // another notice popup. Once the notice is up, both buttons work again.
                    if (!ButtonClicked)
                    {
                        ButtonClicked = true;

                        // The notice is a popup over this page, so the user stays here and can
                        // still tap Accept afterwards.
                        PopupPage declinepopuppage = new PopupPage(true);
                        declinepopuppage.setLabelText("You must accept the Terms and Conditions in order to use this app.", false);
                        await PopupNavigation.Instance.PushAsync(declinepopuppage, true);
                        ButtonClicked = false;
                    }
                };

                acceptbutton.GestureRecognizers.Add(accept);
                // Recognizers are attached only after both handlers exist, so a tap can never
                // reach a button before its handler is wired.
                declinebutton.GestureRecognizers.Add(decline);

                paragraph3.GestureRecognizers.Add(privacyGestureRecognizer);
                // Both labels share this recognizer; a tap on paragraph10 ends up in the
                // terms-of-use branch of the handler, because the sender is not paragraph3.
                paragraph10.GestureRecognizers.Add(privacyGestureRecognizer);
            }
            catch (Exception e)
            {
                // Reached when InitializeComponent or any setup step throws; the page may then be
                // only partly built.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(e.ToString());

                    //display error message
                    PopupPage errorpopuppage = new PopupPage(true);
                    errorpopuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // Not awaited because a constructor cannot await, so the page finishes
                    // constructing before the popup is done being pushed.
                    PopupNavigation.Instance.PushAsync(errorpopuppage, true);
                }
            }
        }

        /// <summary>
        /// An async void event handler, so no caller can observe its exceptions; they are caught
        /// and handled locally instead.
        /// </summary>
        async void PrivacyGestureRecognizer_Tapped(object sender, EventArgs e) //Open privacy-policy or terms-of-use url
        {
            try
            {
                paragraph3.TextColor = Color.Purple;
                //If there is internet
                if (await DoIHaveInternet())
                {
                    //privacy policy
                    if (sender.Equals(paragraph3))
                    {
                        string privacyurl = "";
                        // GetPolicyURL runs on a worker thread through Task.Run. Its result
                        // carries an error and a url, and only a null error is treated as success.
                        var url = await Task.Run(() => DependencyService.Get<IOTAUpdate>().GetPolicyURL("privacy-policy", "url"));
                        if (url.error == null)
                        {
                            privacyurl = url.url;

                            // The Uri constructor throws if the returned text is null or not a
                            // valid absolute URI; the exception is then handled by the catch at
                            // the end of this method.
                            var uri = new Uri(privacyurl);
                            // Hands the address to the platform, which opens it outside the app.
                            Device.OpenUri(uri);
                        }
                        else
                        {
                            //server error
                            PopupPage servererrorpopuppage = new PopupPage(true);
                            servererrorpopuppage.setLabelText("There was an issue with the server. Please try again.", false);
                            await PopupNavigation.Instance.PushAsync(servererrorpopuppage, true);
                        }
                    }
                    //terms of use policy
                    else
                    {
                        string termsofuserurl = "";
                        // Same flow as the privacy branch, but the service is asked for the
                        // "terms-of-use" entry.
                        var url = await Task.Run(() => DependencyService.Get<IOTAUpdate>().GetPolicyURL("terms-of-use", "url"));
                        if (url.error == null)
                        {
                            termsofuserurl = url.url;

                            var uri = new Uri(termsofuserurl);
                            Device.OpenUri(uri);
                        }
                        else
                        {
                            //server error
                            PopupPage servererrorpopuppage = new PopupPage(true);
                            servererrorpopuppage.setLabelText("There was an issue with the server. Please try again.", false);
                            await PopupNavigation.Instance.PushAsync(servererrorpopuppage, true);
                        }
                    }

                }
                else //check for internet
                {
                    // Shown only when all three connectivity checks in DoIHaveInternet have failed
                    // without throwing.
                    PopupPage nointernetpopuppage = new PopupPage(true);
                    nointernetpopuppage.setLabelText("No internet connection. Check your network and try again.", false);
                    await PopupNavigation.Instance.PushAsync(nointernetpopuppage, true);
                }
            }
            catch (Exception ex)
            {
                // Covers failures from the service calls, from Uri parsing and from popup pushes
                // in this handler.
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());

                    //display error message
                    PopupPage errorpopuppage = new PopupPage(true);
                    errorpopuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(errorpopuppage, true);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one connectivity check returns exactly "success". A later
        /// attempt runs only after the earlier one has finished.
        /// </summary>
        async Task<Boolean> DoIHaveInternet()
        {
            try
            {
                // The check is tried with 3, then 6, then 9, and only the exact string "success"
                // counts. In the worst case the three calls run one after another on a worker
                // thread before false is returned.
                if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(3))).Equals("success"))
                {
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(6))).Equals("success"))
                {
                    // A success on a retry is reported to the server with the phone manufacturer
                    // and model and the retry value that passed. That report is awaited before
                    // true is returned, so a slow report delays the caller.
                    ErrorData data = new ErrorData();
                    data.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": First internet retry: 6";
                    string json = JsonConvert.SerializeObject(data);
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(json, "app.dalvotra.example"));
                    return true;
                }
                else if ((await Task.Run(() => DependencyService.Get<IDownloadFile>().CheckForInternet(9))).Equals("success"))
                {
                    ErrorData data = new ErrorData();
                    data.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": Second internet retry: 9";
                    string json = JsonConvert.SerializeObject(data);
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(json, "app.dalvotra.example"));
                    return true;
                }
                else
                {
                    // Reached only when all three checks returned something other than "success";
                    // nothing is reported to the server in this case.
                    return false;
                }
            }
            catch (Exception ex)
            {
                Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);

                if (App.displayErrorMSG)
                {
                    Console.WriteLine(ex.ToString());
                    // In this catch both the server report and the popup are gated on
                    // App.displayErrorMSG, unlike the retry reports above, which are always sent.
                    ErrorData data = new ErrorData();
                    data.ErrDesc = App.PhoneManufacturer + ", " + App.PhoneModel + ": " + ex.ToString();
                    string json = JsonConvert.SerializeObject(data);
                    await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().SendErrorData(json, "app.dalvotra.example"));
                    //display error message
                    PopupPage errorpopuppage = new PopupPage(true);
                    errorpopuppage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(errorpopuppage, true);
                }
                // Returned whether or not the error was reported, so callers treat an exception
                // the same as having no connection.
                return false;
            }
        }
    }
}
