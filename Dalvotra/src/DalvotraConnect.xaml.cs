using System;
using Xamarin.Auth;
using Plugin.SecureStorage;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;

namespace Dalvotra
{
	/// <summary>
	/// Page that works to connect to admin menu, obtain information from Dalvotra devices
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DalvotraConnect : ContentPage
	{
		//Various variables that are used in this form
		public ConnectInformation connectInfoProp { get; set; }
		public bool NetworkChanged { get; set; }
		public string imagePath { get; set; }
		public string IP { get; set; }
		public bool ButtonClicked { get; set; }
		public bool BackButtonPressed { get; set; }

		/// <summary>
		/// Called upon navigating to the page
		/// </summary>
		/// <param name="networkAddress"></param>
		/// <param name="hostIP"></param>
		/// <param name="connectInfo"></param>
		public DalvotraConnect(string networkAddress, string hostIP, ConnectInformation connectInfo)
		{
			//Initialize the components of the page
			InitializeComponent();

			//Booleans to keep track of certain events
			NetworkChanged = false;
			imagePath = "Dalvotra.images.";
			IP = hostIP;

			var pageloaded = false;
			ButtonClicked = false;
			BackButtonPressed = false;

			//Keeps track of how many times the webview checks for content to load
			//After not a certain amount of times, if the action is not successful (for whatever reason),
			//then the program will navigate to the launch screen to reattempt at a different connection method
			var checkcount = 1;

			//Keeps track of which network call has been made to the device
			//Will determine which action will be taken to check the webview page content
			var connectFunction = 0;

			//Sets the information sent to another obect to an initial object passed by another page
			//Information contains certain variables that will be updated throughout the program
			connectInfoProp = connectInfo;

			//Sets the background image of the page
			BackgroundImage = "Background960x1440.png";

			//Sets which network function the webview will attempt to make
			connectFunction = 0;

			//Creates a toolbar in the shape of a grid at the top of the view
			//An image is placed on either side
			//the one on the right shows the logo
			//the one on the left takes the user back to the preceding page
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
			grid.BackgroundColor = Color.FromHex("#6D6E71");

			var LogOffButton = new Image
			{
				Source = ImageSource.FromResource(imagePath + "WLogoWhite.png"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 5, 5, 5),
				Opacity = 1
			};

			var SignOutButton = new Image
			{
				Source = ImageSource.FromResource(imagePath + "BackButtonWhite.png"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(5, 5, 5, 5),
				Opacity = 1
			};

			var LogoIMG = new Frame
			{
				BackgroundColor = Color.Transparent,
				HasShadow = false
			};

			//Adds the images to the toolbar grid
			grid.Children.Add(LogOffButton, 3, 0);
			grid.Children.Add(SignOutButton, 0, 0);
			grid.Children.Add(LogoIMG, 0, 0);

			//Nagivates to the main website using the deivces network IP
			//Webview performs the action
			browserConnect.Source = networkAddress;

			//If the device is not outdated, wait for the webview to load its content
			//and re-navigate the app to the launch screen if it takes too long
			//Otherwise the webview is shown right away
			if (!connectInfoProp.outdated)
			{
				//Shows refreshing popup until the webview loads
				Device.StartTimer(new TimeSpan(0, 0, 1), () =>
				{
					// pageloaded is set by the Navigated handler once a page loads, or once the device
					// asks for credentials and the Login page is pushed, so the timer stops there.
					if (pageloaded)
					{
						ClosePopup();
						ButtonClicked = false;

						return false;
					}
					// The back paths set ButtonClicked before leaving; the page is gone, so is its timer.
					else if (ButtonClicked)
					{
						return false;
					}
					else
					{
						checkcount++;

						// The tick runs once per second and checkcount starts at 1, so this is
						// reached on the 17th tick without a load, about 17 seconds after the page
						// opens.
						if (checkcount == 18)
						{
							// Set before leaving so the back button and toolbar tap cannot also
							// pop this page while the reconnect is under way.
							ButtonClicked = true;

							ClosePopup();
							NavigateToLaunchScreen();

							return false;
						}
						else
						{
							return true;
						}
					}
				});

				//Shows the popup
				ShowRefresh(this, new EventArgs());

				//Performs the action in asynchronous method
				browserConnect.Navigated += async (sender, e) =>
				{
					//Takes in the webview's URL and checks if certain content exists to determine to perform certain action
					if (connectFunction == 0)
					{
						// A URL carrying these login query values means the device asked for
						// credentials, so the Login page is pushed instead of showing the webview.
						if (e.Url.Contains("luci_username=admin&luci_password=") == true)
						{
							var PopUpAction = true;
							pageloaded = true;
							await Navigation.PushAsync(new Login(PopUpAction, networkAddress, false, false, connectInfo));
						}
						else
						{
							pageloaded = true;
							browserConnect.IsVisible = true;
							// Moving connectFunction off 0 makes later navigations inside the
							// webview skip this check, so a later login URL does not push another
							// Login page.
							connectFunction = 1;
						}
					}
				};
			}
			else
			{
				// With an outdated device there is no timer, popup or Navigated handler; the
				// webview replaces the whole content, toolbar included.
				browserConnect.IsVisible = true;
				Content = browserConnect;
			}

			//Declares tap gesture for a grid, which is a toolbar that holds the images at the start and end of the webview UI
			var NavigationPageClick = new TapGestureRecognizer();
			NavigationPageClick.Tapped += async (s, e) =>
			{
				//Takes the user back to the last page when they signed into the app
				if (ButtonClicked == false)
				{
					ButtonClicked = true;
					BackButtonPressed = true;
					await Navigation.PopAsync();
				}
			};

			//Allows tap gesture to be recognized on grid of either side
			SignOutButton.GestureRecognizers.Add(NavigationPageClick);
			LogoIMG.GestureRecognizers.Add(NavigationPageClick);
		}

		/// <summary>
		/// When the back button is pressed, take user back to the preceding page
		/// </summary>
		/// <returns></returns>
		protected override bool OnBackButtonPressed()
		{
			//Takes the user back to the last page when they signed into the app
			if (ButtonClicked == false)
			{
				ButtonClicked = true;
				Navigation.PopAsync();
			}

			// Returning true always consumes the back press, so the system never pops the page
			// itself; popping happens only through the guarded call above.
			return true;
		}

		/// <summary>
		/// Shows popup action that serves as a "loading" screen when it may take more time for the webview to load content
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		async void ShowRefresh(System.Object sender, System.EventArgs e)
		{
			// The false and true passed to PopupPage differ between the load popup and the
			// reconnect popup; ClosePopup pops whichever is on top.
			var popup = new PopupPage(false);
			popup.setLabelText("Loading...", true);
			await PopupNavigation.Instance.PushAsync(popup, true);
		}

		/// <summary>
		/// Re-navigates the app to the Connect Launch Screen
		/// Timeouts due to slow connectivity, or due to a problem with loading the webview's content
		/// In this On Complete method, try to reconnect with a method in which to get content from a device
		/// </summary>
		async void NavigateToLaunchScreen()
		{
			var popup = new PopupPage(true);
			popup.setLabelText("Loading...", true);
			await PopupNavigation.Instance.PushAsync(popup, true);

			string hostIP = null;
			var decide = 1;
			var connectInfo = new ConnectInformation();

			// This indexer throws if "password" was never stored, and it runs outside the try, so
			// that case is not handled by the fallback below.
			var password = Application.Current.Properties["password"] as string;

			//After attempting to gain content this way,
			//if unsuccessful, try it the next way
			try
			{
				hostIP = Application.Current.Properties["ConnectIP"] as string;

				// A device is taken as found only when the icon answers and the second path
				// returns "Invalid"; both are needed before credentials are asked for.
				var netPing = await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico"));

				if (netPing != "Invalid")
				{
					var netPing2 = await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"));

					if (netPing2.Equals("Invalid"))
					{
						connectInfo = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));

						// decide 3 sends the user to Login with the found IP; decide 2 uses the
						// returned information; decide stays 1 when no device was found, leading
						// to GridPage.
						if (connectInfo.ValidPassword.Equals("Invalid"))
						{
							decide = 3;
							IP = hostIP;

							connectInfo.admin_Password = password;
							connectInfo.IP = hostIP;
						}
						else
						{
							decide = 2;
							IP = hostIP;

							connectInfo.admin_Password = password;
							connectInfo.IP = hostIP;

							// The same firmware strings as in the fallback below mark the device as outdated.
							if (connectInfo.model != null && connectInfo.model.Contains("Dalvotra Connec") && (connectInfo.board.firmware.Equals("WGEX-BOTH-20170830") || connectInfo.board.firmware.Equals("WGEX-BOTH-20170503") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180212") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180430") || connectInfo.board.firmware.Equals("WGEX-BOTH-20180431")))
							{
								connectInfo.outdated = true;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				var retStuff = await Task.Run(() => DependencyService.Get<IIPAddressManager>().GetIPAddress());

				if (retStuff != "Invalid")
				{
					string[] IPAddress = retStuff.Split('.');

					// The loop does not break, so when both candidates answer, the values from .2
					// win. hostIP ends on .2 either way; IP holds the address that answered.
					for (var i = 1; i <= 2; i++)
					{
						hostIP = IPAddress[0] + "." + IPAddress[1] + "." + IPAddress[2] + "." + i;

						var netPing = await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/dalvotra.ico"));

						if (netPing != "Invalid")
						{
							var netPing2 = await Task.Run(() => DependencyService.Get<INetworkDiscovery>().NetworkPingAsync(hostIP + "/models/ifthisworksthisisntus.html"));

							if (netPing2.Equals("Invalid"))
							{
								connectInfo = await Task.Run(() => DependencyService.Get<IConnectInformation>().GetConnectInformation(hostIP, password));

								if (connectInfo.ValidPassword.Equals("Invalid"))
								{
									decide = 3;
									IP = hostIP;

									connectInfo.admin_Password = password;
									connectInfo.IP = hostIP;
								}
								else
								{
									decide = 2;
									IP = hostIP;

									connectInfo.admin_Password = password;
									connectInfo.IP = hostIP;

									// Known firmware strings mark the device as outdated, as in
									// the try path above, so it goes to GridPage when decide is 2.
									if (connectInfo.model.Contains("Dalvotra Connec") == true)
									{
										if (connectInfo.board.firmware.Equals("WGEX-BOTH-20170830") ||
										   connectInfo.board.firmware.Equals("WGEX-BOTH-20170503") ||
										   connectInfo.board.firmware.Equals("WGEX-BOTH-20180212") ||
										   connectInfo.board.firmware.Equals("WGEX-BOTH-20180430") ||
										   connectInfo.board.firmware.Equals("WGEX-BOTH-20180431"))
										{
											connectInfo.outdated = true;
										}
									}
								}
							}
						}
					}
				}
			}

			//if outdated is true, connect to the grid page
			//else, connect to the program normally
			if (connectInfoProp.outdated == true)
			{
				// Inserting the next page before this one and then popping replaces this page on
				// the stack, so back does not return to the stalled webview.
				Navigation.InsertPageBefore(new GridPage(connectInfo, IP, true), this);
				await Navigation.PopAsync();
				App.MasterDetailPage.Master = new Menu(connectInfo, IP);
			}
			else if (decide == 1)
			{
				Navigation.InsertPageBefore(new GridPage(connectInfo, IP, true), this);
				await Navigation.PopAsync();
				App.MasterDetailPage.Master = new Menu(connectInfo, IP);
			}
			else if (decide == 2)
			{
				if (connectInfo.outdated == true)
				{
					Navigation.InsertPageBefore(new GridPage(connectInfo, IP, true), this);
					await Navigation.PopAsync();
				}
				else
				{
					Navigation.InsertPageBefore(new ConnectLaunchScreen(connectInfo, IP, false, true), this);
					await Navigation.PopAsync();
				}
			}
			else if (decide == 3)
			{
				Navigation.InsertPageBefore(new Login(true, IP, true, true, connectInfo), this);
				await Navigation.PopAsync();
			}
		}

		/// <summary>
		/// Closes current popup
		/// </summary>
		/// <returns></returns>
		bool ClosePopup()
		{
			try
			{
				// The pop is not awaited, so an exception thrown after the first await is not
				// caught here; the return value is always false.
				PopupNavigation.Instance.PopAsync(true);
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Called when webview is navigating, where it checks the URL string.
		/// If it contains a significant string, it will perform a certain action.
		/// For instance, if it contains the string 'savelogs', it opens the URL outside of the app
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void browserConnect_Navigating(System.Object sender, Xamarin.Forms.WebNavigatingEventArgs e)
		{
			// Matching is case-insensitive; such URLs are opened outside the app and cancelled in
			// the webview.
			if ((e.Url.ToLower().Contains("savelogs")))
			{
				Device.OpenUri(new Uri(e.Url));
				e.Cancel = true;
			}
		}
	}
}
