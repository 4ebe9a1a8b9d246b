/*
 * Runs the sign-in and device-setup flow of a partial page. StartAuthenticationAsync starts an
 * OAuth login through a custom authenticator and hooks Authenticator_Completed and
 * Authenticator_Error onto it; a successful completion calls load_device_list. That method fetches
 * server information, prunes earlier onboarding pages from the navigation stack, checks camera
 * permission and adds the scanning controls. State is shared through the content object: its
 * authenticator, ButtonClicked flag, webServerInfo and layout. Exceptions are logged to Rollbar,
 * optionally shown in a popup, and a timer then calls exitpage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Rollbar;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ZXing;

namespace Dalvotra
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeScannerPage : ContentPage
    {
        async void load_device_list()
        {
			try
			{
				PopupPage initializingpopup = new PopupPage(false);
				initializingpopup.setLabelText("Setting things up...", true);
				await PopupNavigation.Instance.PushAsync(initializingpopup);
				// The dependency-service call runs inside Task.Run so the UI thread is not blocked
				// while the initializing popup is shown.
				DalvotraWebServer DalvotraServer = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.devices.example/qr-codes/types"));

				// A non-null types collection is taken as a successful server reply; otherwise the
				// user gets an error popup and is sent to AddDevicePage.
				if (DalvotraServer.types != null)
				{
					content.webServerInfo = DalvotraServer;
					// The stack is copied into a list first, because calling RemovePage while
					// enumerating NavigationStack would change the collection being walked.
					var arr = new List<Page>();
					foreach (var page in content.Navigation.NavigationStack)
					{
						arr.Add(page);
					}

					// After the reverse, pages are visited from the top of the stack downward.
					arr.Reverse();
					foreach (var page in arr)
					{
						if (page.GetType().Name.Equals("StartUp") ||
							page.GetType().Name.Equals("TermsAndConditions") ||
							page.GetType().Name.Equals("LoginStartUp") ||
							page.GetType().Name.Equals("AccountPage"))
						{
							content.Navigation.RemovePage(page);
						}
					}

					var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

					if (status != PermissionStatus.Granted)
					{
						// If the returned dictionary has no Camera entry, status keeps its checked
						// value, so the layout without the scanner is used.
						var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
						if (results.ContainsKey(Permission.Camera))
							status = results[Permission.Camera];
					}

					// The initializing popup stays up for a fixed four more seconds before any
					// controls are added.
					await Task.Delay(TimeSpan.FromSeconds(4));

					// Both branches add the same trailing four controls; only the first child
					// differs, scannergrid when granted and permissionsLabel otherwise.
					if (status == PermissionStatus.Granted)
					{
						scanStack.Children.Add(scannergrid);
						scanStack.Children.Add(barcodeImage);
						scanStack.Children.Add(scanLabel);
						scanStack.Children.Add(manualLabel);
						scanStack.Children.Add(ContinueWOScanningButton);
						content.content.Children.Add(scanStack);
					}
					else
					{
						scanStack.Children.Add(permissionsLabel);
						scanStack.Children.Add(barcodeImage);
						scanStack.Children.Add(scanLabel);
						scanStack.Children.Add(manualLabel);
						scanStack.Children.Add(ContinueWOScanningButton);
						content.content.Children.Add(scanStack);
					}

					try
					{
						// The empty catch lets the flow go on when there is no popup left to pop.
						await PopupNavigation.Instance.PopAsync();
					}
					catch { }
				}
				else
				{
					try
					{
						await PopupNavigation.Instance.PopAsync();
					}
					catch { }

					PopupPage popup = new PopupPage(true);
					popup.setLabelText("There was an issue communicating with the server. Please check your internet connection and try again.", false);
					await PopupNavigation.Instance.PushAsync(popup);

					App.displayBLECodeScanError = false;
					ConnectInformation Connect = new ConnectInformation();
					// AddDevicePage is inserted beneath this page, so the following PopAsync
					// reveals it instead of the previous page.
					content.Navigation.InsertPageBefore(new AddDevicePage(false, Connect), content);
					await content.Navigation.PopAsync();
				}
			}
			catch (Exception ex)
			{
				// Anything thrown above, including a null DalvotraServer, ends here; exitpage runs
				// one second later.
				RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
				if (App.displayErrorMSG)
				{
					System.Console.WriteLine(ex.ToString());
					PopupPage error = new PopupPage(true);
					error.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(error);
				}
				Device.StartTimer(TimeSpan.FromSeconds(1), exitpage);
			}
		}

        private async void StartAuthenticationAsync()
        {
			try
			{
				// Once ButtonClicked is set, later calls do nothing, since this code never resets
				// the flag.
				if (!content.ButtonClicked)
				{
					content.ButtonClicked = true;
					string baseURL = "https://id.identity.example/identity";
					string state = GenerateState();
					string nonce = GenerateNonce();
					string authorizeResource = "/connect/authorize";
					string client_id = "YOUR_CLIENT_ID";
					string scopes = Uri.EscapeDataString("openid email profile cosmos offline_access");

					string redirect = "com.dalvotracompany.DalvotraDashboard:/oauth2redirect";
					string escapedRedirect = Uri.EscapeDataString(redirect);
					string responseType = Uri.EscapeDataString("id_token token");

					// The whole authorize URL is escaped so it becomes one ReturnUrl value;
					// redirect and scopes are therefore escaped twice, e.g. ':' becomes %3A and
					// then %253A.
					string authUri = Uri.EscapeDataString($"{baseURL}{authorizeResource}?client_id={client_id}" +
									 $"&nonce={nonce}" +
									 $"&redirect_uri={escapedRedirect}" +
									 $"&response_type={responseType}" +
									 $"&scope={scopes}" +
									 $"&state={state}");

					var url = $"{baseURL}/login?profile=togo&behaviourProfile=togo&ReturnUrl={authUri}";

					content.authenticator = new CustomOAuth2Authenticator(
						clientId: client_id,
						scope: scopes,
						authorizeUrl: new Uri(url),
						redirectUrl: new Uri(redirect),
						getUsernameAsync: null, false);

					OAuthLoginPresenter presenter = new OAuthLoginPresenter();
					content.authenticator.Completed += Authenticator_Completed;
					content.authenticator.Error += Authenticator_Error;

					// The authenticator is also stored in AuthenticationState so code outside this
					// page can reach the active login.
					AuthenticationState.Authenticator = content.authenticator;
					presenter.Login(content.authenticator);
					// exitpage is scheduled two seconds after the login presenter is shown.
					Device.StartTimer(TimeSpan.FromSeconds(2), exitpage);
				}
			}
			catch (Exception ex)
			{
				RollbarLocator.RollbarInstance.Log(ErrorLevel.Error, ex);
				if (App.displayErrorMSG)
				{
					System.Console.WriteLine(ex.ToString());
					PopupPage error = new PopupPage(true);
					error.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.", false);
                    await PopupNavigation.Instance.PushAsync(error);
				}
				Device.StartTimer(TimeSpan.FromSeconds(1), exitpage);
			}
		}

		async void Authenticator_Completed(object sender, AuthenticatorCompletedEventArgs e)
		{
			try
			{
				// Handlers are detached only on success; a completed but unauthenticated result
				// does nothing and leaves both handlers attached.
				if (e.IsAuthenticated)
				{
					content.authenticator.Completed -= Authenticator_Completed;
					content.authenticator.Error -= Authenticator_Error;

					content.content.Children.Remove(scanStack);
					topBlueLabel.IsVisible = true;
					secondaryLabel.IsVisible = true;
					// load_device_list is async void, so its exceptions never reach this catch
					// block; it handles them itself.
					load_device_list();
				}
			}
			catch
			{
				try
				{
					await PopupNavigation.Instance.PopAsync();
				}
				catch { }

				PopupPage error = new PopupPage(true);
				error.setLabelText("There was an issue associating with the Dalvotra Server. Please try again later.", false);
				await PopupNavigation.Instance.PushAsync(error);
			}
		}

		/// <summary>
		/// Listener if there is an issue with retrieving authentication
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Error arguements</param>
		async void Authenticator_Error(object sender, AuthenticatorErrorEventArgs e)
		{
			// Only Error is detached here, so Completed stays subscribed.
			content.authenticator.Error -= Authenticator_Error;
			// The scanner grid is added back without any camera-permission check, unlike in
			// load_device_list.
			scanStack.Children.Add(scannergrid);
			scanStack.Children.Add(barcodeImage);
			scanStack.Children.Add(scanLabel);
			scanStack.Children.Add(manualLabel);
			scanStack.Children.Add(ContinueWOScanningButton);
			content.content.Children.Add(scanStack);
			PopupPage popup = new PopupPage(true);
			popup.setLabelText("There was an issue signing into the TOGO server. Please check your TOGO email and password and try again.", false);
			await PopupNavigation.Instance.PushAsync(popup);
		}
    }
}
