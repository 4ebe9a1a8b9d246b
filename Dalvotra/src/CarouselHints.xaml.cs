using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rollbar;
using Rg.Plugins.Popup.Services;

namespace Dalvotra
{
    /*********************************************
     * Class Name: CarouselHints
     * 
     * This class prepares and presents the framework
     * for the connect hints screens.
     *********************************************/
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarouselHints : CarouselPage
    {
        /// <summary>
        /// The public property that holds a ConnectInformation object.
        /// </summary>
        public ConnectInformation connect { get; set; }

        /// <summary>
        /// The public property for holding true or false to determine
        /// if UI objects are clicked.
        /// </summary>
        public bool ButtonClicked { get; set; }

        /// <summary>
        /// The public property for the path to the images in this app.
        /// </summary>
        public string imagePath { get; set; }

        /********************************************
         * The CarouselHints constructor with a ConnectInformation as 
         * a parameter.
         * 
         * The ConnectInformation object
         *******************************************/
        public CarouselHints(ConnectInformation connectInformation)
        {
            // A failure anywhere while building the six screens is logged and reported here, and
            // the page is still returned to the caller with whatever was built before the failure.
            try
            {
                // This must run first, because grid1 to grid6 and stack1 to stack6 are created
                // from the XAML here and stay null until it returns.
                InitializeComponent();

                #region Setting globals
                // Set the imagePath global variable for the path to the images used in this app.
                imagePath = "Dalvotra.images.";

                // Store the passed ConnectInformation object in 
                // a global variable
                connect = connectInformation;
                /******************** END *********************************/

                // Disable flyout menu from appearing off the right or left using swipe
                App.MasterDetailPage.IsGestureEnabled = false;

                // Set the button clicked global value to false (so the button won't do anything).
                ButtonClicked = false;
                #endregion

                #region Hints Screen 1
                // Add a row to the grid
                grid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                // Add three columns to the grid
                // First column - For back button
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                // Second column - Blank
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                // Third column - For logo
                grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

                // Set background color of grid
                grid1.BackgroundColor = Color.FromHex("#6D6E71");

                // Create image for logo
                Image actualimage1 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1
                };

                // Create frame for back button
                Frame backiconcell1 = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                // Create image for back button
                Image backicon1 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1
                };

                // Add object to the grid
                grid1.Children.Add(actualimage1, 2, 0);
                // The frame and the back icon share column 0, the 0.15 star column. With a 400
                // wide page, 5 padding per side and 5 spacing between columns, 380 is shared as
                // 57, 228 and 95.
                grid1.Children.Add(backiconcell1, 0, 0);
                // The icon is added after the frame in the same cell, so it is drawn on top of the
                // transparent frame. Both get the tap recognizer, so a tap on the icon or on the
                // frame around it counts.
                grid1.Children.Add(backicon1, 0, 0);

                // Create image for device hook up
                Image hint1hook = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = ImageSource.FromResource(imagePath + "Hint1Full.png")
                };

                // Add image with hook up picture to stacklayout
                stack1.Children.Add(hint1hook);
                #endregion

                #region Hints Screen 2
                // Add a row to the grid
                grid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                // Add three columns to the grid
                // First column - For back button
                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                // Second column - Blank
                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                // Third column - For logo
                grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

                // Set background color of grid
                grid2.BackgroundColor = Color.FromHex("#6D6E71");

                // Create image for logo
                Image actualimage2 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1
                };

                // Create frame for back button
                Frame backiconcell2 = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                // Create image for back button
                Image backicon2 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1
                };

                // Add object to the grid
                grid2.Children.Add(actualimage2, 2, 0);
                // The frame is added before the icon so the icon is drawn above it, as on screen
                // 1.
                grid2.Children.Add(backiconcell2, 0, 0);
                // Both views in this cell take the shared back recognizer below.
                grid2.Children.Add(backicon2, 0, 0);

                // Create image for power cable hook up instructions
                Image hint2hook = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = ImageSource.FromResource(imagePath + "Hint2Full.png")
                };
                // Add image with hook up picture to stacklayout
                stack2.Children.Add(hint2hook);
                #endregion

                #region Hints Screen 3
                // Add a row to the grid
                grid3.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                // Add three columns to the grid
                // First column - For back button
                grid3.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                // Second column - Blank
                grid3.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                // Third column - For logo
                grid3.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

                // Set background color of grid
                grid3.BackgroundColor = Color.FromHex("#6D6E71");

                // Create image for logo
                Image actualimage3 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1
                };

                // Create frame for back button
                Frame backiconcell3 = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                // Create image for back button
                Image backicon3 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1
                };

                // Add object to the grid
                grid3.Children.Add(actualimage3, 2, 0);
                // The frame is added before the icon so the icon is drawn above it, as on screen
                // 1.
                grid3.Children.Add(backiconcell3, 0, 0);
                // Both views in this cell take the shared back recognizer below.
                grid3.Children.Add(backicon3, 0, 0);

                // Create image for pairing instructions
                Image hint3hook = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = ImageSource.FromResource(imagePath + "Hint3Full.png")
                };

                // Add image with pairing instructions to stacklayout
                stack3.Children.Add(hint3hook);
                #endregion

                #region Hints Screen 4
                // Add a row to the grid
                grid4.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                // Add three columns to the grid
                // First column - For back button
                grid4.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                // Second column - Blank
                grid4.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                // Third column - For logo
                grid4.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

                // Set background color of grid
                grid4.BackgroundColor = Color.FromHex("#6D6E71");

                // Create image for logo
                Image actualimage4 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1
                };

                // Create frame for back button
                Frame backiconcell4 = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                // Create image for back button
                Image backicon4 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1
                };

                // Add object to the grid
                grid4.Children.Add(actualimage4, 2, 0);
                // The frame is added before the icon so the icon is drawn above it, as on screen
                // 1.
                grid4.Children.Add(backiconcell4, 0, 0);
                // Both views in this cell take the shared back recognizer below.
                grid4.Children.Add(backicon4, 0, 0);

                // Create image for using Dalvotra app for CM instructions
                Image hint4hook = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = ImageSource.FromResource(imagePath + "Hint4Full.png")
                };

                // Add image with Dalvotra use instructions to stacklayout
                stack4.Children.Add(hint4hook);
                #endregion

                #region Hints Screen 5
                // Add a row to the grid
                grid5.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                // Add three columns to the grid
                // First column - For back button
                grid5.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                // Second column - Blank
                grid5.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                // Third column - For logo
                grid5.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

                // Set background color of grid
                grid5.BackgroundColor = Color.FromHex("#6D6E71");

                // Create image for logo
                Image actualimage5 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1
                };

                // Create frame for back button
                Frame backiconcell5 = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                // Create image for back button
                Image backicon5 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1
                };

                // Add object to the grid
                grid5.Children.Add(actualimage5, 2, 0);
                // The frame is added before the icon so the icon is drawn above it, as on screen
                // 1.
                grid5.Children.Add(backiconcell5, 0, 0);
                // Both views in this cell take the shared back recognizer below.
                grid5.Children.Add(backicon5, 0, 0);

                // Create image for connect instructions
                Image hint5hook = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = ImageSource.FromResource(imagePath + "Hint5Full.png")
                };

                // Add image with connect instructions to stacklayout
                stack5.Children.Add(hint5hook);
                #endregion

                #region Hints Screen 6
                // Add a row to the grid
                grid6.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });

                // Add three columns to the grid
                // First column - For back button
                grid6.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                // Second column - Blank
                grid6.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                // Third column - For logo
                grid6.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) });

                // Set background color of grid
                grid6.BackgroundColor = Color.FromHex("#6D6E71");

                // Create image for logo
                Image actualimage6 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 5, 5, 5),
                    Opacity = 1
                };

                // Create frame for back button
                Frame backiconcell6 = new Frame
                {
                    BackgroundColor = Color.Transparent,
                    HasShadow = false
                };

                // Create image for back button
                Image backicon6 = new Image
                {
                    Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(5, 5, 5, 5),
                    Opacity = 1
                };

                // Add object to the grid
                grid6.Children.Add(actualimage6, 2, 0);
                // The frame is added before the icon so the icon is drawn above it, as on screen
                // 1.
                grid6.Children.Add(backiconcell6, 0, 0);
                // Both views in this cell take the shared back recognizer below.
                grid6.Children.Add(backicon6, 0, 0);

                #region Hints back gesture recognizer
                // Hint6Gesture gesture recognizer for clicking on the back button of any hint screen
                TapGestureRecognizer Hint6Gesture = new TapGestureRecognizer();
                // One recognizer instance serves all twelve back views on the six screens, so the
                // handler tells them apart only by sender.
                Hint6Gesture.Tapped += async (sender, e) =>
                {
                    // This shared flag also guards OnBackButtonPressed, so only one back action of
                    // either kind starts navigation.
                    if (!ButtonClicked)
                    {
                        // The flag is set before any await, so a second tap that arrives while the
                        // pop is in flight is ignored. It is set back to false only if navigation fails.
                        ButtonClicked = true;
                        // Only the twelve back views carry this recognizer, so in the shown code
                        // this check always holds. It still limits the action to those views if
                        // the recognizer is attached elsewhere.
                        if ((sender.Equals(backicon1)) ||
                            (sender.Equals(backiconcell1)) ||
                            (sender.Equals(backicon2)) ||
                            (sender.Equals(backiconcell2)) ||
                            (sender.Equals(backicon3)) ||
                            (sender.Equals(backiconcell3)) ||
                            (sender.Equals(backicon4)) ||
                            (sender.Equals(backiconcell4)) ||
                            (sender.Equals(backicon5)) ||
                            (sender.Equals(backiconcell5)) ||
                            (sender.Equals(backicon6)) ||
                            (sender.Equals(backiconcell6)))
                        {
                            // Errors from the property lookup, page construction or navigation are
                            // caught here, so they never escape the async event handler.
                            try
                            {
                                // The indexer throws if "ConnectIP" was never stored, and that
                                // exception is caught below. If a value of another type is stored,
                                // as string gives null and that null is passed on.
                                string connectIP = Application.Current.Properties["ConnectIP"] as string;
                                // A new launch screen is put directly beneath this page, so the
                                // pop that follows lands on it and not on whatever page was below
                                // before.
                                Navigation.InsertPageBefore(new ConnectLaunchScreen(connect, connectIP, false, false), this);
                                // The pop must come after the insert, because the insert needs
                                // this page to still be on the stack.
                                await Navigation.PopAsync();
                            }
                            catch (Exception ex)
                            {
                                // The error is logged before the display check, so it is reported
                                // even when the popup is turned off.
                                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                                ButtonClicked = false;
                                // When this is false the failure is only logged, and the user sees
                                // nothing.
                                if (App.displayErrorMSG)
                                {
                                    // Provide popup to user
                                    Console.WriteLine(ex.ToString());
                                    // The meaning of the constructor argument is not shown here,
                                    // so it is kept as in the constructor's own handler.
                                    PopupPage popup = new PopupPage(true);
                                    // This text must match the constructor's handler so the user
                                    // sees the same message for both failure paths.
                                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                                    // Here the push is awaited because the handler is async.
                                    await PopupNavigation.Instance.PushAsync(popup);
                                }
                            }

                        }
                    }
                };
                #endregion

                // Add tap gesture recognizers to frames and images for clicking back button on every hint screen
                backiconcell1.GestureRecognizers.Add(Hint6Gesture);
                // Each view keeps its own recognizer list, so the same instance must be added to
                // every frame and icon. A view left out would not respond to taps.
                backicon1.GestureRecognizers.Add(Hint6Gesture);
                // Screen 2 needs both its frame and its icon to respond.
                backiconcell2.GestureRecognizers.Add(Hint6Gesture);
                // The icon sits over the frame, so it needs the recognizer too.
                backicon2.GestureRecognizers.Add(Hint6Gesture);
                // Screen 3 needs both its frame and its icon to respond.
                backiconcell3.GestureRecognizers.Add(Hint6Gesture);
                // The icon sits over the frame, so it needs the recognizer too.
                backicon3.GestureRecognizers.Add(Hint6Gesture);
                // Screen 4 needs both its frame and its icon to respond.
                backiconcell4.GestureRecognizers.Add(Hint6Gesture);
                // The icon sits over the frame, so it needs the recognizer too.
                backicon4.GestureRecognizers.Add(Hint6Gesture);
                // Screen 5 needs both its frame and its icon to respond.
                backiconcell5.GestureRecognizers.Add(Hint6Gesture);
                // The icon sits over the frame, so it needs the recognizer too.
                backicon5.GestureRecognizers.Add(Hint6Gesture);
                // Screen 6 needs both its frame and its icon to respond.
                backiconcell6.GestureRecognizers.Add(Hint6Gesture);
                // This is the last of the twelve views that share the recognizer.
                backicon6.GestureRecognizers.Add(Hint6Gesture);

                // Create image for refine settings in Dalvotra app instructions
                Image hint6refine = new Image
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Source = ImageSource.FromResource(imagePath + "Hint6Full.png")
                };

                // Add image with refine settings instructions of Dalvotra app to stacklayout
                stack6.Children.Add(hint6refine);
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure while building the screens is logged first, whether or not the user
                // sees it.
                RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
                // When this is false the build failure is only logged, and the user sees nothing.
                if (App.displayErrorMSG)
                {
                    // Provide popup to user
                    Console.WriteLine(ex.ToString());
                    // This popup uses the same constructor argument as the one in the tap handler.
                    PopupPage popup = new PopupPage(true);
                    // The message matches the one in the tap handler.
                    popup.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    // A constructor cannot await, so the push is started and the constructor
                    // returns before the popup appears.
                    PopupNavigation.Instance.PushAsync(popup);
                }
            }
        }

        /**********************************
         * Event for back button pressed on
         * hint screens in case Android.
         *********************************/
        protected override bool OnBackButtonPressed()
        {
            // This is the same flag the on-screen back button uses, so the hardware back key and a
            // tap cannot both start navigation.
            if (!ButtonClicked)
            {
                // The flag is set before navigating so that repeated presses of the hardware key
                // are ignored.
                ButtonClicked = true; // so when clicked the button will not act again

                // Get connectIP
                var connectIP = Application.Current.Properties["ConnectIP"] as string;

                // Replace the page you came from
                Navigation.InsertPageBefore(new ConnectLaunchScreen(connect, connectIP, false, false), this);
                // This override is synchronous and must return a bool, so the pop is started but
                // not awaited.
                Navigation.PopAsync();
            }
            // Returning true tells the platform the press was handled, so the framework does not
            // pop the page itself on top of the pop above. Presses after the first are handled
            // this way too and do nothing.
            return true;
        }
    }
}
