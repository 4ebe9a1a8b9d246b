/*
 * Builds the popup's content in code at construction: an image chosen by a numeric flag, a
 * heading, the caller's message and two buttons, all added to a stack declared in the XAML part of
 * the class. Both buttons close the popup through the Rg.Plugins.Popup navigation service, and Go
 * Back also pushes a home page onto the navigation of the page passed in. A single flag shared by
 * both handlers lets only the first click take effect.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace Dalvotra.Views
{
    /// <summary>
    /// A popup page that shows a warning or stop message with a confirm button and a go back button.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarningPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Stores whether a button was already clicked.
        /// </summary>
        public bool ButtonClicked { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WarningPopup"/> class.
        /// </summary>
        public WarningPopup(int image, String message, String buttonText, Page page)
        {
            InitializeComponent();

            Image exclamationImage = new Image()
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // A value of 0 selects the warning image and any other value selects the stop image;
            // the heading below reads "Warning!" in both cases.
            if (image == 0)
                exclamationImage.Source = ImageSource.FromResource("Dalvotra.images.WarningImage.png");
            else
            {
                exclamationImage.Source = ImageSource.FromResource("Dalvotra.images.StopImage.png");
            }
            Label warningLabel = new Label()
            {
                Text = "Warning!",
                FontSize = App.fontSize+2,
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
            };

            Label messageLabel = new Label()
            {
                Text = message,
                FontSize = App.fontSize,
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center,
            };

            // A null buttonText gives a button with empty text.
            Button ok = new Button()
            {
                Text = buttonText ?? "",
                TextColor = Color.White,
                FontSize = App.fontSize-4,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
            };

            Button GoBack = new Button()
            {
                Text = "Go Back",
                FontSize = App.fontSize - 4,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#008bce"),
                Margin = new Thickness(0, 0, 0, 10),
            };

            // Go Back queues a push of the home page onto the given page's navigation on the main
            // thread without waiting for it, then closes the popup; errors from closing are
            // ignored.
            GoBack.Clicked += async (sender, e) =>
            {
                // ButtonClicked is shared by both handlers, so once either button is pressed the
                // popup ignores every further click.
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await page.Navigation.PushAsync(new TravHomePage(false));
                    });
                    try
                    {
                        await PopupNavigation.Instance.PopAsync();
                    }
                    catch { }
                }
            };
            ok.Clicked += async (sender, e) =>
            {
                if (!ButtonClicked)
                {
                    ButtonClicked = true;
                    try
                    {
                        await PopupNavigation.Instance.PopAsync();
                    }
                    catch { }
                }
            };

            Grid buttonGrid = new Grid();
            buttonGrid.Padding = new Thickness(20, 10, 20, 0);
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            // Confirm goes in column 1 and Go Back in column 0, which puts Go Back on the left.
            buttonGrid.Children.Add(ok, 1, 0);
            buttonGrid.Children.Add(GoBack, 0, 0);

            // stack comes from the XAML part of the class, so these additions need
            // InitializeComponent to have run first.
            stack.Children.Add(exclamationImage);
            stack.Children.Add(warningLabel);
            stack.Children.Add(messageLabel);
            stack.Children.Add(buttonGrid);
        }
    }
}
