using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Dalvotra.Models;
using System;
using System.Threading.Tasks;
using Dalvotra.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalvotra
{
	public partial class AccountPage : ContentPage
	{
		/// <summary>
		/// Loads the user's registered products and opens their list. ButtonClicked stops a second
		/// tap from starting another load while one is in progress, and it is cleared one second
		/// after the work ends.
		/// </summary>
		private async void signInviewTapped(object sender, EventArgs e)
		{
			try{
				// if there is internet
				if (await CheckInternetConnection())  
				{
					// The connection is checked before the guard, so with no internet the offline
					// popup shows on every tap and ButtonClicked stays unchanged.
					if (ButtonClicked == false)
					{
						ButtonClicked = true;

						// show a loading screen
						PopupPage loadingpage = new PopupPage(false);
						loadingpage.setLabelText("Getting Registered Products...", true);
						await PopupNavigation.Instance.PushAsync(loadingpage);

						//get the list of registrations
						DalvotraWebServer registrations = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/products/registrations?paginated=false"));

						// Both a null array and an empty array count as no registrations, so the
						// list page is only opened when there is at least one entry.
						if (registrations.registrations != null && registrations.registrations.Length > 0)
						{
							//turn off the loading screen
							// if the loading screen times out and is tried to be popped off here it instead takes the page at the top of the stack and pops it off which crashes the app.
							try { await PopupNavigation.Instance.PopAsync(true); } catch { }

							// navigate to the registrations list
							await App.MasterDetailPage.Detail.Navigation.PushAsync(new MyRegisteredProducts(connectInfoProp, registrations));
							App.MasterDetailPage.IsPresented = false;
						}

						//if there are no registered products
						else
						{
							// The loading popup has to come off before the message popup goes on.
							// Otherwise the message would sit under the spinner.
							try { await PopupNavigation.Instance.PopAsync(true); } catch { }
							PopupPage popupPage = new PopupPage(true);
							popupPage.setLabelText("No Products Registered", false);
							await PopupNavigation.Instance.PushAsync(popupPage);
						}
						// Clearing ButtonClicked one second later, not right away, means taps made
						// during the navigation or popup animation are still ignored.
						Device.StartTimer(TimeSpan.FromSeconds(1), () =>
						{
							// Return true to continue the timer as repeating, or false to stop
							this.ButtonClicked = false;
							return false;
						});
						registrations = null;
					
					}
				}
				else
				{
					PopupPage popupPage = new PopupPage(true);
					popupPage.setLabelText("No internet connection. Check your network and try again.", false);
					await PopupNavigation.Instance.PushAsync(popupPage);
				}
			}
			catch (Exception ex)
			{
				Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
				if (App.displayErrorMSG)
				{
					Console.WriteLine(ex.ToString());
					// show the error message to the user
					PopupPage popupPage = new PopupPage(true);
					popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
					await PopupNavigation.Instance.PushAsync(popupPage);
				}
				// ButtonClicked also has to be cleared on failure. If not, every later tap on this
				// page would be ignored.
				Device.StartTimer(TimeSpan.FromSeconds(1), () =>
				{
					// Return true to continue the timer as repeating, or false to stop
					this.ButtonClicked = false;
					return false;
				});
			}
		}

		/// <summary>
		/// Works like SelectRegistrations, but asks the web service only for GPS-enabled products
		/// and asks for location permission before opening the list.
		/// </summary>
		private async void Button_Clicked2()
		{
			try
			{
				// if there is internet
				if (await CheckInternetConnection())
				{
					if (ButtonClicked == false)
					{
						ButtonClicked = true;

						// show a loading screen
						PopupPage loadingpage = new PopupPage(false);
						loadingpage.setLabelText("Getting Registered GPS Products...", true);
						await PopupNavigation.Instance.PushAsync(loadingpage);

						//get the list of registrations
						DalvotraWebServer registrations = await Task.Run(() => DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/products/registrations?gps_enabled=1&paginated=false"));

						if (registrations.registrations != null && registrations.registrations.Length > 0)
						{
							// Location permission is only asked for when there is a list to show,
							// so a user with no GPS products is never prompted.
							PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);

							//if this permission has not asked before
							if (status != PermissionStatus.Granted)
							{

								var permissions = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Location });
								// The result dictionary may not contain Location. In that case the
								// earlier status is kept, and it was not Granted.
								if (permissions.ContainsKey(Permission.Location))
								{
									status = permissions[Permission.Location];

								}
							}

							// The list opens either way. goBackToHomeMenu is true only when
							// location access is granted.
							if (status == PermissionStatus.Granted)
							{
								//turn off the loading screen
								try { await PopupNavigation.Instance.PopAsync(true); } catch { }
								bool goBackToHomeMenu = true;

								// navigate to the registrations list
								await App.MasterDetailPage.Detail.Navigation.PushAsync(new GPSDeviceListPage(connectInfoProp, registrations, goBackToHomeMenu));
								App.MasterDetailPage.IsPresented = false;
							}

							else
							{
								try { await PopupNavigation.Instance.PopAsync(true); } catch { }

								// navigate to the registrations list
								bool goBackToHomeMenu = false;
								await App.MasterDetailPage.Detail.Navigation.PushAsync(new GPSDeviceListPage(connectInfoProp, registrations, goBackToHomeMenu));
								App.MasterDetailPage.IsPresented = false;
							}
						}

						//if there are no registered products
						else
						{
							try { await PopupNavigation.Instance.PopAsync(true); } catch { }
							PopupPage popupPage = new PopupPage(true);
							popupPage.setLabelText("No GPS Products Registered", false);
							await PopupNavigation.Instance.PushAsync(popupPage);
						}

						// This is the same one-second release of ButtonClicked as in
						// SelectRegistrations, run on both the found and not-found paths.
						Device.StartTimer(TimeSpan.FromSeconds(1), () =>
						{
							// Return true to continue the timer as repeating, or false to stop
							this.ButtonClicked = false;
							return false;
						});
						registrations = null;
					}
				}
				else
				{
					PopupPage popupPage = new PopupPage(true);
					popupPage.setLabelText("No internet connection. Check your network and try again.", false);
					await PopupNavigation.Instance.PushAsync(popupPage);
				}
			}
			catch (Exception ex)
			{
				Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
				if (App.displayErrorMSG)
				{
					Console.WriteLine(ex.ToString());
					// show the error message to the user
					PopupPage popupPage = new PopupPage(true);
					popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
					await PopupNavigation.Instance.PushAsync(popupPage);
				}
				Device.StartTimer(TimeSpan.FromSeconds(1), () =>
				{
					// Return true to continue the timer as repeating, or false to stop
					this.ButtonClicked = false;
					return false;
				});
			}
		}

		/// <summary>
		/// ButtonClicked is not cleared here, so after this tap the guarded actions on this page
		/// are ignored until ButtonClicked is reset.
		/// </summary>
		private async void backButtonClicked(object sender, EventArgs e)
		{
			if (ButtonClicked == false)
			{
				ButtonClicked = true;
				App.MasterDetailPage.IsGestureEnabled = true;
				NavigateToLaunchScreen();
			}
		}

		/// <summary>
		/// Hides the sign-in controls and adds the reset-email controls to loginstack. A second
		/// call would add the same views again, and the guard only blocks that for one second.
		/// </summary>
		private void forgotPass(object sender, EventArgs e)
		{
			try{
				if (ButtonClicked == false)
				{
					ButtonClicked = true;
					LblErrorMsg.IsVisible = false;
					signInLabel.IsVisible = false;
					userEntry.IsVisible = false;
					passwordEntry.IsVisible = false;
					showPassword.IsVisible = false;
					checkbox.IsVisible = false;
					buttongrid.IsVisible = false;
					createAccount.IsVisible = false;
					forgotLabel.IsVisible = false;
					loginstack.Children.Add(enterEmailResetLabel);
					loginstack.Children.Add(forgotEmailEntry);
					loginstack.Children.Add(buttongrid1);

					Device.StartTimer(TimeSpan.FromSeconds(1), () =>
					{
						// Return true to continue the timer as repeating, or false to stop
						this.ButtonClicked = false;
						return false;
					});
				}
			} catch (Exception ex) {
				Rollbar.RollbarLocator.RollbarInstance.Log(Rollbar.ErrorLevel.Error, ex);
				if (App.displayErrorMSG)
				{
					Console.WriteLine(ex.ToString());
					// show the error message to the user
					PopupPage popupPage = new PopupPage(true);
					popupPage.SetLabels("An error has occurred.", "A message has been sent to Dalvotra support.");
					// The push is not awaited because this handler is synchronous, so a failure
					// inside it is not caught here.
					PopupNavigation.Instance.PushAsync(popupPage);
				}
			}
		}
	}
}
