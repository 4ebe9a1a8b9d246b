/*
 * Builds a popup where the user picks an icon for a device, identified by its serial number, and
 * gives the device a new nickname. The chosen icon is saved in secure storage under the serial
 * number as a "<Name>Small" token, and the constructor reads that same token back to show the
 * current icon. A new nickname goes to the platform's IRegisterProduct service on a background
 * task. The ClickButton flag stops repeated taps and is cleared by a one-second timer. A
 * successful rename sets updateGPS, which makes Cancel or Continue broadcast an "update" message
 * before the popup closes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditGPSDevice
	{
		/// <summary>
		/// Set by any picker selection. Accept uses it to decide whether a new icon has to be
		/// saved.
		/// </summary>
		public bool iconChosen { get; set; }
		/// <summary>
		/// Tap guard shared by the Accept, Cancel and Continue handlers. Accept sets it, and a
		/// one-shot timer clears it one second later, so taps on any of the three buttons in that
		/// second are ignored.
		/// </summary>
		public bool ClickButton { get; set; }
		public string imagePath { get; set; }
        public string currentNickname { get; set; }
        /// <summary>
        /// Set only when AddNickname returns something other than "error". It tells the close
        /// handlers to send the refresh message.
        /// </summary>
        public bool updateGPS { get; set; }

		/// <summary>
		/// serialNumber is shown to the user and is the secure-storage key for the icon. id is
		/// passed only to AddNickname. nickname is shown to the user and compared with the entry
		/// text so that an unchanged name counts as no change.
		/// </summary>
		public EditGPSDevice(string serialNumber, string id, string nickname)
		{
			try
			{
				InitializeComponent();

				// Prefix for embedded resource names. The file names appended to it must match the
				// embedded images exactly, for example "Dalvotra.images." + "RV.png".
				imagePath = "Dalvotra.images.";

				ClickButton = false;

				iconChosen = false;

				title.TextColor = DalvotraColors.DalvotraBlue();

                currentNickname = nickname;

                updateGPS = false;

				Label connectLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = App.fontSize, Margin = new Thickness(10, 0, 0, 5) };
				Label connectValue = new Label { Text = serialNumber, FontSize = App.fontSize, Margin = new Thickness(15, 0, 0, 5) };
				Label imageLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = App.fontSize, Margin = new Thickness(10, 0, 0, 5) };
				Image imageConnecT = new Image { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(10, 0, 0, 5) };

				Picker imagePicker = new Picker { FontSize = App.fontSize, Margin = new Thickness(15, 0, 0, 5) };
				imagePicker.ItemsSource = new List<String>() { "RV", "Cabin", "Home", "Marine", "Truck" };
				// Shows a preview of the selected icon right away, but nothing is saved until
				// Accept. The display name maps to the resource file name, so "Truck" loads
				// "TruckIcon.png" and not "Truck.png".
				imagePicker.SelectedIndexChanged += (sender, e) =>
				{
					try
					{
						// Set before the lookup, so Accept treats any selection as an icon change,
						// even one that matches the stored icon.
						this.iconChosen = true;

						String selectedIcon = imagePicker.Items[imagePicker.SelectedIndex];
						if (selectedIcon.Equals("RV"))
						{
							imageConnecT.Source = ImageSource.FromResource(imagePath + "RV.png");
						}
						else if (selectedIcon.Equals("Cabin"))
						{
							imageConnecT.Source = ImageSource.FromResource(imagePath + "Cabin.png");
						}
						else if (selectedIcon.Equals("Truck"))
						{
							imageConnecT.Source = ImageSource.FromResource(imagePath + "TruckIcon.png");
						}
						else if (selectedIcon.Equals("Marine"))
						{
							imageConnecT.Source = ImageSource.FromResource(imagePath + "Marine.png");
						}
						else if (selectedIcon.Equals("Home"))
						{
							imageConnecT.Source = ImageSource.FromResource(imagePath + "Home.png");
						}
					}
					catch (Exception ex) {
						Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
						if (App.displayErrorMSG)
						{
							Console.WriteLine(ex.ToString());
							PopupPage popupPageMessage = new PopupPage(true);
							popupPageMessage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
							PopupNavigation.Instance.PushAsync(popupPageMessage, true);
						}
					}
				};

				Label currentNameLabel = new Label { Text = "Current Nickname", FontAttributes = FontAttributes.Bold, FontSize = App.fontSize, Margin = new Thickness(10,0,0,5) };
                Label currentNameValueLabel = new Label { Text = "No nickname for this device", TextColor = Color.Gray, FontSize = App.fontSize, Margin = new Thickness(10, 0, 0, 5) };
                // A null or empty nickname keeps the gray placeholder text.
                if (currentNickname != null && currentNickname.Length > 0)
                {
                    currentNameValueLabel.Text = currentNickname;
                    currentNameValueLabel.TextColor = Color.Black;
                }
                Entry nameEntry = new Entry { Placeholder = "Enter new nickname", FontSize = App.fontSize, Margin = new Thickness(15, 0, 0, 5) };

				//Sets the current image for the connected units
				if (CrossSecureStorage.Current.HasKey(serialNumber))
				{
					// The tokens here must match the ones Accept writes. A stored value that
					// matches none of them leaves the image without a source. A serial with no
					// stored key shows the RV icon.
					if (CrossSecureStorage.Current.GetValue(serialNumber).Equals("RVSmall"))
					{
						imageConnecT.Source = ImageSource.FromResource(imagePath + "RV.png");
					}
					else if (CrossSecureStorage.Current.GetValue(serialNumber).Equals("MarineSmall"))
					{
						imageConnecT.Source = ImageSource.FromResource(imagePath + "Marine.png");
					}
					else if (CrossSecureStorage.Current.GetValue(serialNumber).Equals("TruckSmall"))
					{
						imageConnecT.Source = ImageSource.FromResource(imagePath + "TruckIcon.png");
					}
					else if (CrossSecureStorage.Current.GetValue(serialNumber).Equals("CabinSmall"))
					{
						imageConnecT.Source = ImageSource.FromResource(imagePath + "Cabin.png");
					}
					else if (CrossSecureStorage.Current.GetValue(serialNumber).Equals("HomeSmall"))
					{
						imageConnecT.Source = ImageSource.FromResource(imagePath + "Home.png");
					}
				}
				else
				{
					imageConnecT.Source = ImageSource.FromResource(imagePath + "RV.png");
				}



				Button AcceptButton = new Button { Text = "Accept", TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), FontSize = App.fontSize, Margin = new Thickness(0,0,0,10) };
				Button CancelButton = new Button { Text = "Cancel", TextColor = Color.White, FontSize = App.fontSize, BackgroundColor = Color.FromHex("#008bce"),	 Margin = new Thickness(0, 0, 0, 10) };
				// Cancel sits in the button grid, so it can only be tapped while the form is
				// showing.
				CancelButton.Clicked += async (sender, e) =>
				{
					if (!ClickButton)
					{
						if (updateGPS)
						{
							UpdateGPSDevicePage message = new UpdateGPSDevicePage { message = "update"};
							// The message is queued on the main thread, and the pop is then
							// awaited.
							Device.BeginInvokeOnMainThread(() =>
							{
								MessagingCenter.Send<UpdateGPSDevicePage>(message, "UpdateGPSDevicePage");
							});
						}
						try
						{
							// Any exception from PopAsync is swallowed, so an error while closing
							// does not end the handler with an unhandled exception.
							await PopupNavigation.Instance.PopAsync();
						}
						catch { }
					}
				};

				Button ContinueButton = new Button { Text = "Continue", FontSize = App.fontSize, TextColor = Color.White, BackgroundColor = Color.FromHex("#008bce"), Margin = new Thickness(0, 0, 0, 10) };
				// Behaves the same as Cancel. Accept adds it to the stack only after the form is
				// hidden, so it is the way out of the result screen.
				ContinueButton.Clicked += async (sender, e) =>
				{
					if (!ClickButton)
					{
						if (updateGPS)
						{
							UpdateGPSDevicePage message = new UpdateGPSDevicePage { message = "update"};
							Device.BeginInvokeOnMainThread(() =>
							{
								MessagingCenter.Send<UpdateGPSDevicePage>(message, "UpdateGPSDevicePage");
							});
						}
						try
						{
							await PopupNavigation.Instance.PopAsync();
						}
						catch { }
					}
				};

				Label WaitingLabel = new Label { Text = "Changing the nickname...", TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };
				ActivityIndicator activityIndicator = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Color = DalvotraColors.DalvotraBlue(), IsEnabled = true };
				Label SuccessLabel = new Label { TextColor = Color.FromHex("#565656"), FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center };
				Label ErrorLabel = new Label { Text = "You haven't selected an icon or changed the nickname. If you do not wish to make any changes to this device, press the cancel button.", TextColor = Color.Red, FontSize = App.fontSize, HorizontalOptions = LayoutOptions.Center, IsVisible = false, Margin = new Thickness(0,10,0,5) };

				// No column definitions are given, so the Grid creates one column for each index
				// used: Cancel is in column 0 on the left and Accept is in column 1 on the right.
				Grid buttongrid = new Grid { Padding = new Thickness(20, 10, 20, 0), RowDefinitions = { new RowDefinition { Height = new GridLength(50) }, } };
				buttongrid.Children.Add(AcceptButton, 1, 0);
				buttongrid.Children.Add(CancelButton, 0, 0);

				// The order of Children sets the vertical order. ErrorLabel is at the top. The
				// waiting, success and Continue views are appended later, below the button grid,
				// which is hidden by then.
				stack.Children.Add(ErrorLabel);
				stack.Children.Add(connectLabel);
				stack.Children.Add(connectValue);
				stack.Children.Add(imageLabel);
				stack.Children.Add(imageConnecT);
				stack.Children.Add(imagePicker);
                stack.Children.Add(currentNameLabel);
                stack.Children.Add(currentNameValueLabel);
				stack.Children.Add(nameEntry);
				stack.Children.Add(buttongrid);

				// Checks that something changed, then renames the device if needed, then saves any
				// icon choice, and finally replaces the form with a success or error result plus
				// Continue.
				AcceptButton.Clicked += async (sender, e) =>
				{
                    try
                    {
                        if (!ClickButton)
                        {
                            ClickButton = true;
                            String status = "success";
                            // Rejects the tap when no icon was picked and the entry is empty or
                            // equals the current nickname. For example, with current nickname
                            // "Camper", entry "Camper" and no icon picked, only ErrorLabel is
                            // shown. The form stays as it is and can be retried once the timer
                            // clears ClickButton.
                            if (iconChosen == false && (nameEntry.Text == null || nameEntry.Text.Length <= 0 || nameEntry.Text == currentNickname))
                            {
                                ErrorLabel.IsVisible = true;
                            }
                            else
                            {
                                // The name is sent only when it is non-empty and differs from the
                                // current one. For example, if only an icon was picked, this block
                                // is skipped and the device is not contacted.
                                if (nameEntry.Text != null && nameEntry.Text.Length > 0 && nameEntry.Text != currentNickname)
                                {
                                    // The form is hidden and the waiting label and spinner are
                                    // appended while the call runs.
                                    stack.Children.Add(WaitingLabel);
                                    stack.Children.Add(activityIndicator);
                                    ErrorLabel.IsVisible = false;
                                    connectLabel.IsVisible = false;
                                    connectValue.IsVisible = false;
                                    imageLabel.IsVisible = false;
                                    imageConnecT.IsVisible = false;
                                    imagePicker.IsVisible = false;
                                    buttongrid.IsVisible = false;
                                    nameEntry.IsVisible = false;
                                    currentNameValueLabel.IsVisible = false;
                                    currentNameLabel.IsVisible = false;

                                    // Task.Run moves the call off the UI thread, so the spinner
                                    // keeps animating. The await returns to the UI context, so the
                                    // view changes below are safe to make.
                                    String response = await Task.Run(() => DependencyService.Get<IRegisterProduct>().AddNickname(id, nameEntry.Text));


                                    // Only the exact string "error" counts as a failure. Any other
                                    // response is a success and sets updateGPS.
                                    if (response.Equals("error"))
                                    {
                                        status = "failed";
                                        ErrorLabel.Text = "There was an issue changing the nickname. Please try again later.";
                                    }
                                    else
                                    {
                                        updateGPS = true;
                                    }

                                    WaitingLabel.IsVisible = false;
                                    activityIndicator.IsVisible = false;
                                }

                                // The icon is saved whatever happened to the nickname, so a failed
                                // rename still keeps a newly chosen icon.
                                if (iconChosen == true)
                                {
                                    String selectedIcon = imagePicker.Items[imagePicker.SelectedIndex];
                                    if (selectedIcon.Equals("RV"))
                                    {
                                        CrossSecureStorage.Current.SetValue(serialNumber, "RVSmall");
                                    }
                                    else if (selectedIcon.Equals("Cabin"))
                                    {
                                        CrossSecureStorage.Current.SetValue(serialNumber, "CabinSmall");
                                    }
                                    else if (selectedIcon.Equals("Truck"))
                                    {
                                        CrossSecureStorage.Current.SetValue(serialNumber, "TruckSmall");
                                    }
                                    else if (selectedIcon.Equals("Marine"))
                                    {
                                        CrossSecureStorage.Current.SetValue(serialNumber, "MarineSmall");
                                    }
                                    else if (selectedIcon.Equals("Home"))
                                    {
                                        CrossSecureStorage.Current.SetValue(serialNumber, "HomeSmall");
                                    }
                                }

                                // The form is hidden again here because the icon-only path skipped
                                // the hiding done above.
                                ErrorLabel.IsVisible = false;
                                connectLabel.IsVisible = false;
                                connectValue.IsVisible = false;
                                imageLabel.IsVisible = false;
                                imageConnecT.IsVisible = false;
                                imagePicker.IsVisible = false;
                                buttongrid.IsVisible = false;
                                nameEntry.IsVisible = false;
                                currentNameValueLabel.IsVisible = false;
                                currentNameLabel.IsVisible = false;

                                // On failure, ErrorLabel is made visible again with the nickname
                                // message set above, and Continue is offered without the success
                                // label.
                                if (status.Equals("success"))
                                {
                                    stack.Children.Add(SuccessLabel);
                                    stack.Children.Add(ContinueButton);
                                }
                                else
                                {
                                    ErrorLabel.IsVisible = true;
                                    stack.Children.Add(ContinueButton);
                                }

                            }
                            try
                            {
                                // Unfocus dismisses an open picker or keyboard. Any exception from
                                // it is ignored so the result screen still appears.
                                imagePicker.Unfocus();
                                nameEntry.Unfocus();
                            }
                            catch { }
                            // Returning false makes the timer fire only once. This clears
                            // ClickButton after every Accept path that did not throw.
                            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                            {
                                ClickButton = false;
                                return false;
                            });
                        }
                    }
                    catch (Exception ex) {
                        Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
                        WaitingLabel.IsVisible = false;
                        activityIndicator.IsVisible = false;
                        // Continue is added only when the form is already hidden and Continue is
                        // not already present. This avoids a second Continue button and leaves the
                        // user a way to close the popup. If the exception happened while the form
                        // was still showing, the form stays as it is.
                        if (!buttongrid.IsVisible && !stack.Children.Contains(ContinueButton))
                        {
                            ErrorLabel.Text = "There was an issue changing the nickname. Please try again later.";
                            ErrorLabel.IsVisible = true;
                            stack.Children.Add(ContinueButton);
                        }
                        if (App.displayErrorMSG)
                        {
                            Console.WriteLine(ex.ToString());
                            PopupPage popupPageMessage = new PopupPage(true);
                            popupPageMessage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                            // The error popup is awaited before the guard timer starts, so
                            // ClickButton stays set until the popup push finishes.
                            await PopupNavigation.Instance.PushAsync(popupPageMessage, true);
                        }
                        // Clears ClickButton here too, because the timer at the end of the try
                        // block is skipped when an exception is thrown.
                        Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                        {
                            ClickButton = false;
                            return false;
                        });
                    }
				};


				// The label texts are assigned after the handlers are attached. This has no effect
				// on the handlers, because they read the labels only when a button is tapped. Both
				// branches assign the same strings.
				if (CrossSecureStorage.Current.HasKey("ModelValue") && CrossSecureStorage.Current.GetValue("ModelValue").Equals("WF2-TH2"))
				{
					connectLabel.Text = "Unit";
					imageLabel.Text = "Current icon";
					imagePicker.Title = "Select icon";
					SuccessLabel.Text = "The changes have been made successfully!";
				}
                else
				{
					connectLabel.Text = "Unit";
					imageLabel.Text = "Current icon";
					imagePicker.Title = "Select icon";
					SuccessLabel.Text = "The changes have been made successfully!";
				}
			}
			catch (Exception e) {
				// A failure while building the page is logged. The error popup is shown only when
				// App.displayErrorMSG is set. This push is not awaited because constructors cannot
				// await.
				Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
				if (App.displayErrorMSG)
				{
					Console.WriteLine(e.ToString());
					PopupPage popupPageMessage = new PopupPage(true);
					popupPageMessage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
					PopupNavigation.Instance.PushAsync(popupPageMessage, true);
				}
			}
		}
	}
}
