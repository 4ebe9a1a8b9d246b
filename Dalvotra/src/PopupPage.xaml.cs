/*
 * A popup dialog built on Rg.Plugins.Popup shows one or two text labels with an optional activity
 * spinner. It closes on any tap, or, when built uncloseable, only after ten taps with a countdown
 * message. Callers construct it, then call setLabelText, SetLabels or outOfDate to choose its
 * content. outOfDate adds an update button whose click loads a device page in a WebView; once
 * navigation reaches a URL containing "flashfile", a status message and a close button replace the
 * WebView. The preventBackButton and CanClose flags decide whether the back button and background
 * clicks dismiss it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public string LabelText { get; set; }
        public bool preventBackButton { get; set; }
        public string IP { get; set; }
        public ConnectInformation connectInfo { get; set; }
        public Button updateButton { get; set; }
        public bool CanClose { get; set; }
        public int timesTapped { get; set; }

        /// <summary>
        /// closeable picks the tap handler and the three dismissal flags. Both branches attach the
        /// recognizer to stack, so every tap inside that layout counts. updateButton is built here
        /// but is only put into the layout by outOfDate.
        /// </summary>
        public PopupPage(bool closeable = true)
        {
            InitializeComponent();
            IP = "Invalid";
            preventBackButton = false;
            timesTapped = 0;
            PopUpLabel2.IsVisible = false;
            PopUpLabel.FontSize = App.fontSize;
            PopUpLabel2.FontSize = App.fontSize;
            NotRespondingLabel.FontSize = App.fontSize;
            if (closeable)
            {
                var control = new TapGestureRecognizer();
                control.Tapped += Popuptapped_Tapped;
                stack.GestureRecognizers.Add(control);
                CloseWhenBackgroundIsClicked = true;
                CanClose = true;
                preventBackButton = false;
            }
            else
            {
                var control = new TapGestureRecognizer();
                control.Tapped += uncloseable_Tapped;
                stack.GestureRecognizers.Add(control);
                CloseWhenBackgroundIsClicked = false;
                preventBackButton = true;
                CanClose = false;
            }
            updateButton = new Button() { Text = "Update", TextColor = Color.White, FontSize = App.fontSize };
            updateButton.BackgroundColor = Color.FromHex("#008bce");
            updateButton.Clicked += Update_Clicked;
        }

        private void Popuptapped_Tapped(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }
        /// <summary>
        /// When ActivityRunning is false, activity is removed from stack, and a later call passing
        /// true does not add it back. Passing true sets preventBackButton, and nothing in this
        /// method clears it again.
        /// </summary>
        public void setLabelText(string Label, bool ActivityRunning = false)
        {
            PopUpLabel.Text = Label;
            if (!ActivityRunning)
            {
                stack.Children.Remove(activity);
            }
            else
            {
                preventBackButton = true;
            }
        }
        /// <summary>
        /// Works like setLabelText, but also reveals PopUpLabel2, which the constructor hides.
        /// </summary>
        public void SetLabels(string label1, string label2, bool ActivityRunning = false)
        {
            PopUpLabel2.IsVisible = true;
            PopUpLabel.Text = label1;
            PopUpLabel2.Text = label2;
            if (!ActivityRunning)
            {
                stack.Children.Remove(activity);
            }
            else
            {
                preventBackButton = true;
            }
        }

        /// <summary>
        /// Counts taps on an uncloseable popup. Taps 1 to 4 do nothing, and tap 5 shows
        /// NotRespondingLabel with its markup text. Taps 6 to 9 count down from "4 more" to "1
        /// more", and tap 10 pops the popup. Taps past 10 match no branch.
        /// </summary>
        private void uncloseable_Tapped(object sender, EventArgs e)
        {
            timesTapped += 1;
            if (timesTapped == 5)
            {
                NotRespondingLabel.IsVisible = true;
            }
            else if (timesTapped == 6)
            {
                NotRespondingLabel.Text = "Popup not responding? Tap 4 more times to close";
            }
            else if (timesTapped == 7)
            {
                NotRespondingLabel.Text = "Popup not responding? Tap 3 more times to close";
            }
            else if (timesTapped == 8)
            {
                NotRespondingLabel.Text = "Popup not responding? Tap 2 more times to close";
            }
            else if (timesTapped == 9)
            {
                NotRespondingLabel.Text = "Popup not responding? Tap 1 more time to close";
            }
            else if (timesTapped == 10)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }
        }
        /// <summary>
        /// Stores the host and connection details, blocks back-button and background dismissal, and
        /// swaps the spinner for updateButton. Update_Clicked reads connectInfo, so this must run
        /// before the button can be clicked.
        /// </summary>
        public void outOfDate(String hostIP, ConnectInformation connectInformation)
        {
            IP = hostIP;
            connectInfo = connectInformation;
            preventBackButton = true;
            CloseWhenBackgroundIsClicked = false;
            PopUpLabel.Text = "Your ConnecT device is not running software that is compatible with the Dalvotra app. Several features of the app will not be available with the current version. Please click on the ConnecT icon and update the software.";
            stack.Children.Remove(activity);
            stack.Children.Add(updateButton);
        }

        /// <summary>
        /// Padding is cleared so the 1000 by 1000 WebView fills the popup. The URL is built from
        /// connectInfo.IP and connectInfo.admin_Password, not from the IP property.
        /// </summary>
        private void Update_Clicked(object sender, EventArgs e)
        {
            stack.Padding = new Thickness(0, 0, 0, 0);
            var webView = new WebView();
            webView.WidthRequest = 1000;
            webView.HeightRequest = 1000;
            webView.Source = "http://" + connectInfo.IP + "/cgi-bin/luci/themes/dalvotra2/flashops.htm?luci_username=admin&luci_password=" + connectInfo.admin_Password;

            PopUpLabel.IsVisible = false;
            updateButton.IsVisible = false;
            preventBackButton = true;
            stack.Children.Add(webView);
            // Runs on every navigation and checks the URL for "flashfile" in any case. On a match
            // it hides the WebView, restores the 20-unit padding, and adds a Close button that
            // uses the same pop handler as a tap.
            webView.Navigated += (object sender1, WebNavigatedEventArgs e1) => 
            {
                if (e1.Url.ToLower().Contains("flashfile"))
                {
                    webView.IsVisible = false;
                    PopUpLabel.IsVisible = true;
                    stack.Padding = new Thickness(20, 20, 20, 20);
                    PopUpLabel.Text = "The ConnecT is being updated. This may take up to 5 minutes.";
                    var closeButton = new Button { Text = "Close", TextColor = Color.White };
                    closeButton.BackgroundColor = Color.FromHex("#008bce");
                    closeButton.Clicked += Popuptapped_Tapped;
                    stack.Children.Add(closeButton);
                }
            };
        }
        /// <summary>
        /// Returning false keeps the popup open when CanClose is false. Otherwise the base class
        /// decides, and it follows CloseWhenBackgroundIsClicked.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            if (CanClose == false)
            {
                return false;
            }
            else
            {
                return base.OnBackgroundClicked();
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Dismisses itself when it shows the scan-connection error but neither
            // App.displayBLECodeScanError nor CodeScannerPage.BLECodeScanned is set. PopAsync is
            // not awaited, so the empty catch only swallows exceptions thrown synchronously.
            if (PopUpLabel.Text.Contains("The device that was scanned could not be connected to"))
            {
                if (App.displayBLECodeScanError == false && CodeScannerPage.BLECodeScanned == false)
                {
                    try
                    {
                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                    }
                    catch { }
                }
            }

        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        /// <summary>
        /// Always returns true, so the back press never reaches the page underneath. The popup pops
        /// itself only when preventBackButton is false.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!preventBackButton)
            {
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                return true;
            }
            else
            {
                return true;
            }

        }
    }
}
