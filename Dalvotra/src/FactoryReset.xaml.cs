/*
 * Shows a confirmation popup, built in code inside the constructor, that resets a connected device
 * to its factory settings. Pressing Reset hides the prompt and shows a waiting label and spinner.
 * It then sends a command object, carrying the stored IP address and password, through a
 * platform-registered ISendCommand service on a background thread. The reply picks a success or
 * error message, and either one is followed by a Continue button that closes the popup. A shared
 * ButtonClicked flag blocks Cancel, Continue and repeat resets while a request is in flight, and a
 * one-second timer that calls ResetButtonClicked clears it.
 */
using System;
using System.Threading.Tasks;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Dalvotra.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FactoryReset : Rg.Plugins.Popup.Pages.PopupPage
	{

		/// <summary>
		/// Read by OnBackButtonPressed; the constructor sets it to true, so the hardware back
		/// button leaves the popup open.
		/// </summary>
		public bool preventBackButton { get; set; }
		public string imagePath { get; set; }

		public ConnectInformation connectInformation { get; set; }

		public object permissionChecked { get; }

		/// <summary>
		/// True from the moment Reset is handled until one second after the reply; while it is
		/// true, Cancel and Continue taps do nothing.
		/// </summary>
		public bool ButtonClicked { get; set; }

		public FactoryReset(ConnectInformation connect)
		{
			try
			{
				InitializeComponent();

				imagePath = "Dalvotra.images.";
				preventBackButton = true;
				ButtonClicked = false;

				Label factoryResetLabel = new Label()
				{
					Text = "Factory Reset",
					FontSize = App.fontSize,
					TextColor = DalvotraColors.DalvotraBlue(),
					FontAttributes = FontAttributes.Bold,
					Margin = new Thickness(0, 0, 0, 30),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				Label warning = new Label()
				{
					Text = "Warning",
					FontSize = App.fontSize,
					TextColor = Color.Red,
					FontAttributes = FontAttributes.Bold,
					Margin = new Thickness(0, 0, 0, 30),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};
				Label mainText = new Label()
				{
					Text = "This will reset all settings in the ConnecT to the original factory" +
							" settings. Any changes you have made to the ConnecT, including network" +
						   " name, IP address, and passwords will be lost. Do you want to perform a" +
						   " factory reset?",
					FontSize = App.fontSize,
					TextColor = Color.FromHex("#565656"),
					Margin = new Thickness(0, 0, 0, 30),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};

				// Star widths of 0.45/0.1/0.45 put the two buttons in the outer columns with a gap
				// between them; a 300-unit-wide grid gives 135/30/135.
				Grid buttons = new Grid() { BackgroundColor = Color.White };
				buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.45, GridUnitType.Star) });
				buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.1, GridUnitType.Star) });
				buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.45, GridUnitType.Star) });

				buttons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

				Button CancelButton = new Button
				{
					Text = "Cancel",
					FontSize = App.fontSize,
					BackgroundColor = Color.FromHex("#008bce"),
					TextColor = Color.White,
					CornerRadius = 10,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				// Closes the popup unless a reset is underway; any PopAsync exception is
				// swallowed, so a tap on an already-closed popup does not crash.
				CancelButton.Clicked += async (sender, e) =>
				{
					if (!ButtonClicked)
					{

						try
						{
							await PopupNavigation.Instance.PopAsync();
						}
						catch
						{
						}
					}
				};

				Button factoryReset = new Button
				{
					Text = "Reset",
					FontSize = App.fontSize,
					BackgroundColor = Color.FromHex("#008bce"),
					TextColor = Color.White,
					CornerRadius = 10,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				};

				// Added to the stack only after the reply arrives, and shared by the success and
				// error paths.
				Button ContinueButton = new Button
				{
					Text = "Continue",
					FontSize = App.fontSize,
					BackgroundColor = Color.FromHex("#008bce"),
					TextColor = Color.White,
					Margin = new Thickness(0, 0, 0, 10)
				};
				// Because ButtonClicked stays true for one second after the reply, Continue taps
				// within that second are ignored.
				ContinueButton.Clicked += async (sender, e) =>
				{
					if (!ButtonClicked)
					{

						try
						{
							await PopupNavigation.Instance.PopAsync();
						}
						catch
						{
						}
					}
				};


				buttons.Children.Add(CancelButton, 0, 0);
				buttons.Children.Add(factoryReset, 2, 0);

				Label WaitingLabel = new Label
				{
					Text = "Please wait for ConnecT to respond...",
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
					IsEnabled = true
				};

				Label SuccessLabel = new Label
				{
					Text = "Please wait while your ConnecT factory resets. You will need to reconnect your smartphone or tablet to the ConnecT's network.",
					TextColor = Color.FromHex("#565656"),
					FontSize = App.fontSize,
					HorizontalOptions = LayoutOptions.Center
				};

				Label ErrorLabel = new Label
				{
					Text = "There was an error communicating to the device. Please try again later.",
					TextColor = Color.FromHex("#565656"),
					FontSize = App.fontSize,
					HorizontalOptions = LayoutOptions.Center
				};

				// HasKey is checked first so GetValue is not called for an absent key; for the
				// matching model, the device name is replaced in the prompt, waiting and success
				// texts, but not in the heading or error text.
				if (CrossSecureStorage.Current.HasKey("ModelValue") && CrossSecureStorage.Current.GetValue("ModelValue").Equals("WF2-TH2"))
				{
					WaitingLabel.Text = WaitingLabel.Text.Replace("ConnecT", "Roadlink");
					SuccessLabel.Text = SuccessLabel.Text.Replace("ConnecT", "Roadlink");
					mainText.Text = mainText.Text.Replace("ConnecT", "Roadlink");
				}

				Random rnd = new Random();
				// Next(0, 999) excludes its upper bound, so the id is "0" to "998", for example
				// "417".
				string resourceid = rnd.Next(0, 999).ToString();

				// Indexing Properties throws if a key is absent, and that exception reaches the
				// outer catch; "as string" yields null for a non-string value.
				string AApassword = Application.Current.Properties["password"] as string;
				string IPAddress = Application.Current.Properties["ConnectIP"] as string;

				CommandObject commandObject = new CommandObject()
				{
					CommandDestination = "ConnecT",
					DestinationIP = IPAddress,
					resourceid = resourceid,
					admin_Password = AApassword
				};

				// Only the prompt goes into the XAML-defined stack now; the waiting and result
				// views are appended later by the handler.
				stack.Children.Add(factoryResetLabel);
				stack.Children.Add(warning);
				stack.Children.Add(mainText);
				stack.Children.Add(buttons);

				// The handler is a local function so it can capture the local views and command
				// object and unsubscribe itself by name.
				factoryReset.Clicked += FactoryReset_Clicked;

				async void FactoryReset_Clicked(object sender, EventArgs e)
				{
					try
					{
						if (!ButtonClicked)
						{
							// The flag is set and the handler detached before any await, so a
							// second tap cannot send the command twice.
							ButtonClicked = true;
							factoryReset.Clicked -= FactoryReset_Clicked;
							// Only a confirmed reset sets this field; the command object built
							// earlier carries no reset request until then.
							commandObject.RestoreFactoryDefaults = "yes";

							warning.IsVisible = false;
							mainText.IsVisible = false;
							buttons.IsVisible = false;

							stack.Children.Add(WaitingLabel);
							stack.Children.Add(activityIndicator);

							// Task.Run keeps the blocking send off the UI thread; an exception
							// thrown by the send becomes a "failed" response, so the code below
							// always gets an object.
							ResponseObject response = await Task.Run(() =>
							{
								try
								{
									return DependencyService.Get<ISendCommand>().SendCommand(commandObject);
								}
								catch (Exception)
								{
									return new ResponseObject() { task = "failed" };
								}
							});

							// Any task value other than "success" shows the error message.
							if (response.task.Equals("success"))
							{
								WaitingLabel.IsVisible = false;
								activityIndicator.IsVisible = false;
								stack.Children.Add(SuccessLabel);
								stack.Children.Add(ContinueButton);
							}
							else
							{
								WaitingLabel.IsVisible = false;
								activityIndicator.IsVisible = false;
								stack.Children.Add(ErrorLabel);
								stack.Children.Add(ContinueButton);
							}

							// The callback returns false, so it runs once and re-enables Continue
							// one second after the result appears.
							Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
						}
					}
					catch (Exception ex)
					{
						Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
						if (App.displayErrorMSG)
						{
							System.Console.WriteLine(ex.ToString());
							PopupPage popupPage = new PopupPage(true);
							popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
							await PopupNavigation.Instance.PushAsync(popupPage);
						}
						// The error view is added only if the waiting view was shown and no result
						// view exists yet, so a failure after a result was shown does not add a
						// second Continue button.
						if (stack.Children.Contains(WaitingLabel) && !stack.Children.Contains(ContinueButton))
						{
							WaitingLabel.IsVisible = false;
							activityIndicator.IsVisible = false;
							stack.Children.Add(ErrorLabel);
							stack.Children.Add(ContinueButton);
						}
						// The timer is also started on this path, so Continue becomes usable again
						// after an exception.
						Device.StartTimer(TimeSpan.FromSeconds(1), ResetButtonClicked);
					}
				}
			}
			catch (Exception e)
			{
				// Constructor failures are always logged; the error popup appears only when
				// App.displayErrorMSG is set, and PushAsync is not awaited because a constructor
				// cannot await.
				Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, e);
				if (App.displayErrorMSG)
				{
				System.Console.WriteLine(e.ToString());
					PopupPage popupPage = new PopupPage(true);
					popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
					PopupNavigation.Instance.PushAsync(popupPage);
				}
			}
	   }

		/// <summary>
		/// One-shot timer callback: returning false stops Device.StartTimer from calling it again.
		/// </summary>
		private bool ResetButtonClicked()
		{
			ButtonClicked = false;
			return false;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		protected override bool OnBackgroundClicked()
		{
			return base.OnBackgroundClicked();
		}

		/// <summary>
		/// Returns true on both paths, so the platform never handles back itself; the popup closes
		/// on back only when preventBackButton is false.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if (!preventBackButton)
			{
				PopupNavigation.Instance.PopAsync();
				return true;
			}
			else
			{
				return true;
			}
		}
	}
}
