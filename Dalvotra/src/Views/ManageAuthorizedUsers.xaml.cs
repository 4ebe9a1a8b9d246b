/*
 * Shows the other users authorized on one registered product, each with edit and delete buttons,
 * plus a button to add a new one. The constructor builds a header bar in grid and a six-column
 * listing in layout. In layout, seven fixed rows hold the title, an add image and a divider, and
 * each listed user then takes five rows. The add, edit and delete popups raise OnUpdateScreen,
 * which runs the constructor's local UpdateScreen function: it downloads the registrations again,
 * finds this product by serial number, trims layout back to its fixed rows and rebuilds the
 * listing. The handlers share the ButtonClicked guard, and once a refresh has run, leaving the
 * page swaps in a fresh MyRegisteredProducts page below this one before popping.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalvotra.Utility;
using Syncfusion.SfTabView.XForms;

namespace Dalvotra.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageAuthorizedUsers : ContentPage
    {
        /// <summary>
        /// Set to true by UpdateScreen after it has downloaded fresh registrations. The back tap
        /// handler and OnBackButtonPressed then replace the MyRegisteredProducts page below this
        /// one so it reflects the new data.
        /// </summary>
        public bool updateScreen = false;
        public String imagePath { set; get; }
        /// <summary>
        /// Guard shared by the back tap, add, edit and delete handlers; each of them does nothing
        /// while it is true. The add, edit and delete handlers set it and clear it again with a
        /// one-second timer.
        /// </summary>
        public Boolean ButtonClicked { get; set; }
        /// <summary>
        /// The registration whose users are listed. UpdateScreen replaces it with the matching
        /// entry from freshly downloaded registrations, and the rebuilt rows read from it.
        /// </summary>
        public RegisteredInformation information { get; set; }
        public UpdateAuthorizedUserPopup updateAuthorizedUserPopup { get; set; }
        public DeleteAuthorizedUserPopup deleteAuthorizedUserPopup { get; set; }
        public AddAuthorizedUser addAuthorizedUser { get; set; }
        /// <summary>
        /// Copied once from the constructor's registration. UpdateScreen uses it to find the same
        /// product again among the downloaded registrations.
        /// </summary>
        public string serialNumber { get; set; }
        /// <summary>
        /// Null until UpdateScreen fetches it; after that it is passed to the MyRegisteredProducts
        /// page rebuilt on the way back.
        /// </summary>
        public DalvotraWebServer webServer { get; set; }

        public ManageAuthorizedUsers(RegisteredInformation registeredInformation)
        {
            InitializeComponent();
            // Prefix for embedded resource names; image file names are appended to it, e.g.
            // "Dalvotra.images." + "Edit.png".
            this.imagePath = "Dalvotra.images.";
            this.ButtonClicked = false;
            this.BackgroundImageSource = "Background960x1440.png";
            this.information = registeredInformation;
            this.serialNumber = registeredInformation.serial_number;
            // Header bar: one 45-unit row with three star columns in the ratio 0.15 : 0.6 : 0.25,
            // with the back control in the left column and the logo in the right one.
            this.grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(45)
            });
            this.grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.15, GridUnitType.Star)
            });
            this.grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.6, GridUnitType.Star)
            });
            this.grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.25, GridUnitType.Star)
            });
            this.grid.BackgroundColor = Color.FromHex("#6D6E71");
            // Font size for the user rows, from the screen width divided by the pixel density:
            // e.g. ScreenWidth 1080 with PixelDensity 3 gives 360 * 0.125 = 45, then / 3 = 15,
            // then * 0.8 = 12. Names use this plus 3, here 15.
            var fontSize = ((App.ScreenWidth /App.PixelDensity) * 0.125) / 3 * 0.8;
            Image image = new Image();
            image.Source = ImageSource.FromResource((imagePath + "WLogoWhite.png"));
            image.Aspect = Aspect.AspectFit;
            image.VerticalOptions = LayoutOptions.Start;
            image.HorizontalOptions = LayoutOptions.End;
            image.Margin = new Thickness(0, 5, 5, 5);
            image.Opacity = 1;
            // Transparent, shadowless frame in the same cell as the back arrow; it gets the same
            // tap recognizer, so taps on it also go back.
            Frame frameLogo = new Frame();
            frameLogo.BackgroundColor = Color.Transparent;
            frameLogo.HasShadow = false;
            Image back = new Image();
            back.Source = ImageSource.FromResource((imagePath + "BackButtonWhite.png"));
            back.Aspect = Aspect.AspectFit;
            back.VerticalOptions = LayoutOptions.Start;
            back.HorizontalOptions = LayoutOptions.Start;
            back.Margin = new Thickness(5, 5, 5, 5);
            back.Opacity = 1;

            this.grid.Children.Add(image, 2, 0);
            this.grid.Children.Add(frameLogo, 0, 0);
            this.grid.Children.Add(back, 0, 0);
            // When a refresh has happened, every MyRegisteredProducts page in the stack is
            // removed, and a new one built from GridPage.currentConnectInformation and the latest
            // webServer is inserted just below this page, so popping lands on current data.
            // Otherwise it only pops.
            var backButtonEvent = new TapGestureRecognizer();
            backButtonEvent.Tapped += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    try
                    {
                        // updateScreen becomes true only after UpdateScreen has run at least once
                        // on this page.
                        if (updateScreen)
                        {
                            // The stack is copied into a list first because RemovePage changes
                            // NavigationStack while it is being scanned. Pages are matched by type
                            // name, so every MyRegisteredProducts instance is removed, not only
                            // the nearest one.
                            var pages = new List<Page>();
                            foreach (var page in this.Navigation.NavigationStack)
                            {
                                pages.Add(page);
                            }
                            pages.Reverse();
                            foreach (var page in pages)
                            {
                                if (page.GetType().Name.Equals("MyRegisteredProducts"))
                                {
                                    this.Navigation.RemovePage(page);
                                }
                            }
                            // InsertPageBefore puts the new page directly beneath this one, which
                            // is the page PopAsync then reveals.
                            this.Navigation.InsertPageBefore(new MyRegisteredProducts(GridPage.currentConnectInformation, webServer), this);
                            await this.Navigation.PopAsync();
                        }
                        else
                        {
                            await this.Navigation.PopAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are reported to Rollbar; the console output and the error popup
                        // appear only when App.displayErrorMSG is set.
                        Rollbar.RollbarLocator.RollbarInstance
                           .Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, true);
                        }
                    }
                }
            };
            back.GestureRecognizers.Add(backButtonEvent);
            frameLogo.GestureRecognizers.Add(backButtonEvent);
            var label = new Label
            {
                Text = "Manage Authorized Users",
                FontSize = App.fontSize + 5,
                TextColor = Color.FromHex("#565656"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold
            };
            var addNew = new Image
            {
                Source = ImageSource.FromResource((imagePath + "AddAccount.png")),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            var divider = new Grid
            {
                BackgroundColor = DalvotraColors.DalvotraBlue()
            };
            var addNewButton = new Button()
            {
                Text = "Add new user",
                FontSize = App.fontSize,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 10)
            };
            // Six star columns summing to 1.0: a 0.01 margin, two 0.1 columns and a 0.4 column
            // that together hold a user's name and status text, then 0.2 for the edit button and
            // 0.19 for the delete button.
            this.layout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.01, GridUnitType.Star)
            });
            this.layout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.1, GridUnitType.Star)
            });
            this.layout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.1, GridUnitType.Star)
            });
            this.layout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.4, GridUnitType.Star)
            });
            this.layout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.2, GridUnitType.Star)
            });
            this.layout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.19, GridUnitType.Star)
            });
            // Seven fixed rows, indices 0 to 6: a spacer, the title (40), the add image (60),
            // three 5-unit rows with the divider in the middle one (row 4), and a 10-unit gap.
            // UpdateScreen keeps exactly seven row definitions when it clears the list, so adding
            // or removing a fixed row here means changing its 7 and the starting row index too.
            this.layout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(5)
            });
            this.layout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(40)
            });
            this.layout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(60)
            });
            this.layout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(5)
            });
            this.layout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(5)
            });
            this.layout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(5)
            });
            this.layout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(10)
            });
            // These three are the first children added to layout. UpdateScreen relies on that
            // order when it keeps the first three children and removes the rest.
            this.layout.Children.Add(label, 0, 1);
            this.layout.Children.Add(addNew, 0, 2);
            this.layout.Children.Add(divider, 1, 4);
            // Title and add image span all six columns; the divider starts at column 1 and spans
            // the remaining five.
            Grid.SetColumnSpan(label, 6);
            Grid.SetColumnSpan(addNew, 6);
            Grid.SetColumnSpan(divider, 5);
            // First row index after the seven fixed rows; each listed user advances it by five.
            var count = 7;
            // A null or empty userRegistrations array shows the empty-list message instead.
            // Entries flagged as the current user are skipped, so an array holding only such an
            // entry shows neither user rows nor the message.
            if (information.userRegistrations != null && information.userRegistrations.Length != 0)
            {
                foreach (var item in information.userRegistrations)
                {
                    { 
                        // Local captured by the edit and delete commands below, so each command
                        // opens its popup for this entry.
                        var value = item;
                       if(value.current_user == false)
                        {
                            //Name row

                            // name label (value [ userName ]
                            var userName = new Label
                            {
                                Text = value.redactedUser.name,
                                FontSize = fontSize + 3,
                                TextColor = Color.FromHex("#565656"),
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Start
                            };
                            // The name spans columns 1 to 3 (the right edge 4 is exclusive),
                            // leaving columns 4 and 5 of the same row for the edit and delete
                            // buttons.
                            this.layout.Children.Add(userName, 1, 4, count, count+1);

                            var editButton = new ImageButton()
                            {
                                Source = ImageSource.FromResource((imagePath + "Edit.png")),
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.End,
                                BackgroundColor = Color.Transparent,
                                Margin = new Thickness(0, 0, 5, 0)
                            };

                            // Opens UpdateAuthorizedUserPopup for this entry and subscribes
                            // UpdateScreen, so the popup can trigger a refresh of this page.
                            editButton.Command = new Command(() =>
                            {
                                if (!this.ButtonClicked)
                                {
                                    try
                                    {
                                        this.ButtonClicked = true;
                                        this.updateAuthorizedUserPopup = new UpdateAuthorizedUserPopup(value);
                                        this.updateAuthorizedUserPopup.OnUpdateScreen += UpdateScreen;
                                        // The push is not awaited. The timer below therefore
                                        // starts at once, and the catch only sees exceptions
                                        // thrown before PushAsync returns its task.
                                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(this.updateAuthorizedUserPopup, true);
                                        // A StartTimer callback that returns false runs once:
                                        // ButtonClicked is cleared one second later, so repeated
                                        // taps within that second are ignored.
                                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { this.ButtonClicked = false; return false; });
                                    }
                                    catch (Exception ex)
                                    {
                                        Rollbar.RollbarLocator.RollbarInstance
                                           .Log(Rollbar.ErrorLevel.Error, ex);
                                        if (App.displayErrorMSG)
                                        {
                                            Console.WriteLine(ex.ToString());
                                            PopupPage popupPage = new PopupPage(true);
                                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, true);
                                        }
                                    }
                                }
                                return;
                            });

                            this.layout.Children.Add(editButton, 4, count);

                            var deleteButton = new ImageButton()
                            {
                                Source = ImageSource.FromResource((imagePath + "Delete.png")),
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.End,
                                BackgroundColor = Color.Transparent,
                                Margin = new Thickness(0, 0, 5, 0)
                            };

                            // Mirrors the edit command with DeleteAuthorizedUserPopup, also
                            // subscribing UpdateScreen.
                            deleteButton.Command = new Command(() =>
                            {
                                if (!ButtonClicked)
                                {
                                    try
                                    {
                                        this.ButtonClicked = true;
                                        deleteAuthorizedUserPopup = new DeleteAuthorizedUserPopup(value);
                                        deleteAuthorizedUserPopup.OnUpdateScreen += UpdateScreen;
                                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(deleteAuthorizedUserPopup, true);
                                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { this.ButtonClicked = false; return false; });
                                    }
                                    catch (Exception ex)
                                    {
                                        Rollbar.RollbarLocator.RollbarInstance
                                           .Log(Rollbar.ErrorLevel.Error, ex);
                                        if (App.displayErrorMSG)
                                        {
                                            Console.WriteLine(ex.ToString());
                                            PopupPage popupPage = new PopupPage(true);
                                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, true); 
                                        }
                                    }
                                }
                            });

                            this.layout.Children.Add(deleteButton, 5, count);

                            // Moves to the entry's second row, which holds the expiry status
                            // across columns 1 to 4.
                            ++count;
                            //Expires at row

                            if (value.access_expires_at != null)
                            {
                                // DateTime.Compare is positive only when now is later than the
                                // expiry, so an expiry equal to now still shows "Expires at". The
                                // value goes through Convert.ToDateTime, so a value it cannot
                                // convert throws here while the page is being built.
                                if (DateTime.Compare(DateTime.Now, Convert.ToDateTime(value.access_expires_at)) > 0)
                                {
                                    var expiresAt = new Label
                                    {
                                        Text = "Access Expired",
                                        FontSize = fontSize,
                                        TextColor = Color.FromHex("#565656"),
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Start
                                    };
                                    this.layout.Children.Add(expiresAt, 1, 5, count, count + 1);
                                }
                                else
                                {
                                    // The "{0}" format renders the date with the current culture's
                                    // default date and time pattern.
                                    var expiresAt = new Label
                                    {
                                        Text = "Expires at " + String.Format("{0}", Convert.ToDateTime(value.access_expires_at)),
                                        FontSize = fontSize,
                                        TextColor = Color.FromHex("#565656"),
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Start
                                    };
                                    this.layout.Children.Add(expiresAt, 1, 5, count, count + 1);
                                }
                                
                            } else
                            {
                                // A null expiry means the access has no end date.
                                var expiresAt = new Label
                                {
                                    Text = "Access does not expire",
                                    FontSize = fontSize,
                                    TextColor = Color.FromHex("#565656"),
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Start
                                };
                                this.layout.Children.Add(expiresAt, 1, 5, count, count + 1);
                            }
                            
                            ++count;

                            // The entry's third row holds the verification status across columns 1
                            // to 3.
                            if (value.verified)
                            {
                                var verified = new Label
                                {
                                    Text = "Verified",
                                    FontSize = fontSize,
                                    TextColor = Color.FromHex("#565656"),
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Start
                                };
                                this.layout.Children.Add(verified, 1, 4, count, count + 1);
                            } else
                            {
                                var verified = new Label
                                {
                                    Text = "Not Verified",
                                    FontSize = fontSize,
                                    TextColor = Color.FromHex("#565656"),
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Start
                                };
                                this.layout.Children.Add(verified, 1, 4, count, count + 1);
                            }
                            
                            ++count;

                            //Divider
                            var divider2 = new Grid
                            {
                                BackgroundColor = DalvotraColors.DalvotraBlue()
                            };
                            // The fourth row holds a divider across columns 1 to 5. The count then
                            // advances twice, past the divider and past the blank 10-unit spacer
                            // row, so the next entry starts five rows after this one began.
                            this.layout.Children.Add(divider2, 1, 6, count, count + 1);
                            ++count;
                            ++count;


                            // Row heights for this entry's five rows, in order: name 30, expiry
                            // 40, verified 30, divider 2, spacer 10. Example: with two listed
                            // users the entries use rows 7 to 11 and 12 to 16, and layout ends up
                            // with 17 row definitions.
                            this.layout.RowDefinitions.Add(new RowDefinition
                            {
                                Height = new GridLength(30)
                            });
                            this.layout.RowDefinitions.Add(new RowDefinition
                            {
                                Height = new GridLength(40)
                            });
                            this.layout.RowDefinitions.Add(new RowDefinition
                            {
                                Height = new GridLength(30)
                            });
                            this.layout.RowDefinitions.Add(new RowDefinition
                            {
                                Height = new GridLength(2)
                            });
                            this.layout.RowDefinitions.Add(new RowDefinition
                            {
                                Height = new GridLength(10)
                            });
                        }
                               
                    }
                    
                }
            } else
            {
                // Placed in row 7 across all six columns when the product has no user entries at
                // all.
                var noUsers = new Label
                {
                    Text = "There are no authorized users for this product. Please select the button below to add an authorized user.",
                    FontSize = App.fontSize + 3,
                    TextColor = Color.FromHex("#565656"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };

                this.layout.Children.Add(noUsers, 0, count);
                Grid.SetColumnSpan(noUsers, 6);
            }
            // The add button goes into view rather than layout, so UpdateScreen's trimming of
            // layout leaves it in place.
            view.Children.Add(addNewButton);
            // Opens AddAuthorizedUser with the whole registration and subscribes UpdateScreen.
            // Unlike the edit and delete commands, this handler awaits the push.
            addNewButton.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    try
                    {
                        this.ButtonClicked = true;

                        this.addAuthorizedUser = new AddAuthorizedUser(this.information);
                        this.addAuthorizedUser.OnUpdateScreen += UpdateScreen;
                        // The one-second reset below is scheduled only after the awaited push
                        // completes.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(this.addAuthorizedUser, true);
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { this.ButtonClicked = false; return false; });
                    }
                    catch (Exception ex)
                    {
                        Rollbar.RollbarLocator.RollbarInstance
                           .Log(Rollbar.ErrorLevel.Error, ex);
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPage = new PopupPage(true);
                            popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, true);
                        }
                        // On failure the guard is also cleared after a second, so the add button
                        // responds again.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () => { this.ButtonClicked = false; return false; });
                    }
                }
            };

            // A local function, so it shares fontSize, count, imagePath and addNewButton with the
            // constructor; it runs whenever one of the popups raises OnUpdateScreen. Being async
            // void, no caller can await it or catch its exceptions.
            async void UpdateScreen()
            {
                // Waits half a second before pushing the progress popup onto the popup stack.
                await Task.Delay(System.TimeSpan.FromMilliseconds(500));
                // Progress popup that each branch below pops again when it finishes.
                PopupPage popupPage = new PopupPage(false);
                popupPage.setLabelText("Updating...",true);

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popupPage, true);
                // Records whether this product still appears in the downloaded registrations; if
                // not, the page closes.
                Boolean found = false; //Used to check if the current user has permissions still


                // The server call runs on a thread-pool thread through Task.Run. The await resumes
                // on the page's context before the layout is changed.
                this.webServer = await Task.Run(() => {
                    return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.registry.example/v2/products/registrations?paginated=false");
                });
                // From here on, leaving the page through either back handler rebuilds
                // MyRegisteredProducts with this webServer.
                this.updateScreen = true;
                // update the User Registrations of this product after an update (i.e. deleted a user permission)
                if (webServer.registrations != null && webServer.registrations.Length != 0)
                {
                    // Every registration is scanned; if several share the serial number, the last
                    // one wins.
                    foreach (var item in webServer.registrations)
                    {
                        if (item.serial_number.Equals(this.serialNumber))
                        {
                            found = true;
                            this.information = item;
                        }
                    }
                    if (found)
                    {
                        //Remove user entries
                        var nume = this.layout.Children.Count;
                        var temp2 = 0;
                        // Keeps the first three children (title, add image, divider) and removes
                        // every later one. Enumerable.Reverse buffers the children before yielding
                        // them, so removing inside the loop does not disturb it, and the first
                        // nume - 3 items it yields are the newest. Example: two listed users give
                        // 3 + 2 * 5 = 13 children, so the 10 newest are removed.
                        if (nume > 3)
                        {
                            foreach (View child in this.layout.Children.Reverse())
                            {
                                if(temp2 < nume - 3)
                                {
                                    this.layout.Children.Remove(child);
                                }
                                ++temp2;
                            }
                        }

                        var count2 = this.layout.RowDefinitions.Count;
                        var tempTwo = 0;
                        // The same trim for row definitions, keeping the seven fixed rows: two
                        // listed users give 7 + 10 = 17 definitions, of which the last 10 are
                        // removed.
                        if (count2 > 7)
                        {
                            foreach (var child in this.layout.RowDefinitions.Reverse())
                            {
                                if (tempTwo < count2 - 7)
                                {
                                    this.layout.RowDefinitions.Remove(child);
                                }
                                ++tempTwo;
                            }
                        }
                        // Resets the variable shared with the constructor, so the rebuilt entries
                        // start again at row 7.
                        count = 7;
                        // Rebuilds the entries as the constructor does, from the refreshed
                        // registration, except that each expiry row here is 30 units high instead
                        // of 40.
                        if (this.information.userRegistrations != null && this.information.userRegistrations.Length != 0)
                        {
                            foreach (var item in this.information.userRegistrations)
                            {
                              var value = item;
                              if (value.current_user == false) 
                                {
                                    //Name row

                                    // name label (value [ userName ]
                                    var userName = new Label
                                    {
                                        Text = value.redactedUser.name,
                                        FontSize = fontSize + 3,
                                        TextColor = Color.FromHex("#565656"),
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.Start
                                    };
                                    this.layout.Children.Add(userName, 1, 4, count, count + 1);

                                    var editButton = new ImageButton()
                                    {
                                        Source = ImageSource.FromResource((imagePath + "Edit.png")),
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.End,
                                        BackgroundColor = Color.Transparent,
                                        Margin = new Thickness(0, 0, 5, 0)
                                    };

                                    // The new commands subscribe UpdateScreen again, so each later
                                    // change made through them refreshes the page again.
                                    editButton.Command = new Command(() =>
                                    {
                                        if (!this.ButtonClicked)
                                        {
                                            try
                                            {
                                                this.ButtonClicked = true;
                                                // value here is the entry from the downloaded
                                                // registration, not the one the page was built with.
                                                this.updateAuthorizedUserPopup = new UpdateAuthorizedUserPopup(value);
                                                this.updateAuthorizedUserPopup.OnUpdateScreen += UpdateScreen;
                                                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(this.updateAuthorizedUserPopup, true);
                                                Device.StartTimer(TimeSpan.FromSeconds(1), () => { this.ButtonClicked = false; return false; });
                                            }
                                            catch (Exception ex)
                                            {
                                                Rollbar.RollbarLocator.RollbarInstance
                                                   .Log(Rollbar.ErrorLevel.Error, ex);
                                                if (App.displayErrorMSG)
                                                {
                                                    Console.WriteLine(ex.ToString());
                                                    PopupPage errorPopupPage = new PopupPage(true);
                                                    errorPopupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(errorPopupPage, true);
                                                }
                                            }
                                        }
                                        return;
                                    });

                                    this.layout.Children.Add(editButton, 4, count);

                                    var deleteButton = new ImageButton()
                                    {
                                        Source = ImageSource.FromResource((imagePath + "Delete.png")),
                                        VerticalOptions = LayoutOptions.Center,
                                        HorizontalOptions = LayoutOptions.End,
                                        BackgroundColor = Color.Transparent,
                                        Margin = new Thickness(0, 0, 5, 0)
                                    };

                                    deleteButton.Command = new Command(() =>
                                    {
                                        if (!this.ButtonClicked)
                                        {
                                            try
                                            {
                                                this.ButtonClicked = true;
                                                deleteAuthorizedUserPopup = new DeleteAuthorizedUserPopup(value);
                                                deleteAuthorizedUserPopup.OnUpdateScreen += UpdateScreen;
                                                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(deleteAuthorizedUserPopup, true);
                                                Device.StartTimer(TimeSpan.FromSeconds(1), () => { this.ButtonClicked = false; return false; });
                                            }
                                            catch (Exception ex)
                                            {
                                                Rollbar.RollbarLocator.RollbarInstance
                                                   .Log(Rollbar.ErrorLevel.Error, ex);
                                                if (App.displayErrorMSG)
                                                {
                                                    Console.WriteLine(ex.ToString());
                                                    PopupPage errorPopupPage = new PopupPage(true);
                                                    errorPopupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(errorPopupPage, true);
                                                }
                                            }
                                        }
                                    });

                                    this.layout.Children.Add(deleteButton, 5, count);

                                    ++count;
                                    //Expires at row

                                    if (value.access_expires_at != null)
                                    {
                                        if (DateTime.Compare(DateTime.Now, Convert.ToDateTime(value.access_expires_at)) > 0)
                                        {
                                            var expiresAt = new Label
                                            {
                                                Text = "Access Expired",
                                                FontSize = fontSize,
                                                TextColor = Color.FromHex("#565656"),
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.Start
                                            };
                                            this.layout.Children.Add(expiresAt, 1, 5, count, count + 1);
                                        }
                                        else
                                        {
                                            var expiresAt = new Label
                                            {
                                                Text = "Expires at " + String.Format("{0}", Convert.ToDateTime(value.access_expires_at)),
                                                FontSize = fontSize,
                                                TextColor = Color.FromHex("#565656"),
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.Start
                                            };
                                            this.layout.Children.Add(expiresAt, 1, 5, count, count + 1);
                                        }

                                    }
                                    else
                                    {
                                        var expiresAt = new Label
                                        {
                                            Text = "Access does not expire",
                                            FontSize = fontSize,
                                            TextColor = Color.FromHex("#565656"),
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.Start
                                        };
                                        this.layout.Children.Add(expiresAt, 1, 5, count, count + 1);
                                    }

                                    ++count;

                                    if (value.verified)
                                    {
                                        var verified = new Label
                                        {
                                            Text = "Verified",
                                            FontSize = fontSize,
                                            TextColor = Color.FromHex("#565656"),
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.Start
                                        };
                                        this.layout.Children.Add(verified, 1, 4, count, count + 1);
                                    }
                                    else
                                    {
                                        var verified = new Label
                                        {
                                            Text = "Not Verified",
                                            FontSize = fontSize,
                                            TextColor = Color.FromHex("#565656"),
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.Start
                                        };
                                        this.layout.Children.Add(verified, 1, 4, count, count + 1);
                                    }

                                    ++count;

                                    //Divider
                                    var divider2 = new Grid
                                    {
                                        BackgroundColor = DalvotraColors.DalvotraBlue()
                                    };
                                    this.layout.Children.Add(divider2, 1, 6, count, count + 1);
                                    ++count;
                                    ++count;


                                    this.layout.RowDefinitions.Add(new RowDefinition
                                    {
                                        Height = new GridLength(30)
                                    });
                                    this.layout.RowDefinitions.Add(new RowDefinition
                                    {
                                        Height = new GridLength(30)
                                    });
                                    this.layout.RowDefinitions.Add(new RowDefinition
                                    {
                                        Height = new GridLength(30)
                                    });
                                    this.layout.RowDefinitions.Add(new RowDefinition
                                    {
                                        Height = new GridLength(2)
                                    });
                                    this.layout.RowDefinitions.Add(new RowDefinition
                                    {
                                        Height = new GridLength(10)
                                    });
                                }

                            }
                        }
                        else
                        {
                            // The same empty-list message as in the constructor, again placed at
                            // row 7.
                            var noUsers = new Label
                            {
                                Text = "There are no authorized users for this product. Please select the button below to add an authorized user.",
                                FontSize = App.fontSize + 3,
                                TextColor = Color.FromHex("#565656"),
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center
                            };

                            this.layout.Children.Add(noUsers, 0, count);
                            Grid.SetColumnSpan(noUsers, 6);
                        }
                        // Adds the same button instance the constructor created; its Clicked
                        // handler is already attached, so no second handler is added.
                        view.Children.Add(addNewButton);
                        // Closes the progress popup; any exception from PopAsync is ignored.
                        try
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                        }
                        catch { }
                    }
                    else
                    {
                        
                        // The product is no longer among the downloaded registrations: the
                        // progress popup closes and the page itself is popped.
                        try
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                        }
                        catch { }
                        await this.Navigation.PopAsync();
                    }
                }
                else
                {
                    // No registrations came back at all, which is handled like a missing product.
                    try
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                    }
                    catch { }
                    await this.Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Hardware back runs the same navigation as the header back tap, but without the
        /// ButtonClicked guard and without awaiting PopAsync.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (updateScreen)
            {
                // Copied into a list because RemovePage modifies NavigationStack during the scan.
                var pages = new List<Page>();
                foreach (var page in this.Navigation.NavigationStack)
                {
                    pages.Add(page);
                }
                pages.Reverse();
                foreach (var page in pages)
                {
                    if (page.GetType().Name.Equals("MyRegisteredProducts"))
                    {
                        this.Navigation.RemovePage(page);
                    }
                }
                // The fresh products page sits directly beneath this one, so the pop below reveals
                // it.
                this.Navigation.InsertPageBefore(new MyRegisteredProducts(GridPage.currentConnectInformation, webServer), this);
                this.Navigation.PopAsync();
            }
            else
            {
                this.Navigation.PopAsync();
            }
            // Returning true marks the press as handled, so the platform does not also pop the
            // page itself.
            return true;
        }
    }
}
