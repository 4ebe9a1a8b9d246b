/*
 * Rebuilds the menu's tools grid each time the page appears and keeps the sign-in tokens in secure
 * storage current. The awaited member_category result picks the layout. When it is true, the
 * find-device and quick-start entries are taken out and placed again in rows 3 and 4, depending on
 * the server's country list. Otherwise only quick start is placed again, in row 3. Server and
 * authentication calls go through DependencyService services on the thread pool, and their results
 * update the userToken, identityToken and authToken keys.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.CSharp;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.Permissions;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Dalvotra {
    public partial class Menu : ContentPage {
        
        /// <summary>
        /// Because this is an async void override, the page does not wait for it. Each grid change
        /// lands after the awaited call before it finishes, and code after an await resumes on the
        /// UI synchronization context, so editing the grid there is allowed.
        /// </summary>
        protected override async void OnAppearing() {
            if (await member_category()) {
                try {
                    // The four views are removed first, so each appearance places them again
                    // instead of adding to the previous layout.
                    toolsgrid.Children.Remove(findDeviceImage);
                    toolsgrid.Children.Remove(findDeviceLabel);
                    toolsgrid.Children.Remove(quickStartLabel);
                    toolsgrid.Children.Remove(quickStartImage);
                    // Rows from index 3 on hold the entries this method places, so only those are
                    // trimmed and rows 0 to 2 stay. Each RemoveAt has its own try so an index past
                    // the end does not stop the rest. With 4 rows, RemoveAt(3) drops the last one,
                    // while RemoveAt(4) and RemoveAt(5) throw and are swallowed.
                    if (toolsgrid.RowDefinitions.Count > 3) {
                        try {
                            toolsgrid.RowDefinitions.RemoveAt(3);
                        } catch { }

                        try {
                            toolsgrid.RowDefinitions.RemoveAt(4);
                        } catch { }

                        try {
                            toolsgrid.RowDefinitions.RemoveAt(5);
                        } catch { }
                    }
                } catch { }

                // A stored userToken makes the country list decide whether find-device is shown.
                // Without it, only quick start and the auth token are handled, in the else branch
                // below.
                if (CrossSecureStorage.Current.HasKey("userToken")) {
                    // Set once the null-country cleanup starts, so the outer catch can tell a
                    // failure inside that cleanup from a failure of the first lookup.
                    bool noCountriesHandled = false;
                    try {
                        // The lookup is a blocking call run through Task.Run, which keeps the UI
                        // thread free while it waits. A throw here, or a null result dereferenced
                        // on the next line, goes to the outer catch.
                        DalvotraWebServer serverinfo = await Task.Run(() => { return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/countries"); });

                        // A non-null country list leads to find-device in row 3, with quick start
                        // moved down to row 4.
                        if(serverinfo.countries != null) {
                            // Each entry gets its own 25-unit row, added before views are placed
                            // at that row index.
                            toolsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                            toolsgrid.Children.Add(this.findDeviceLabel, 1, 3);
                            toolsgrid.Children.Add(this.findDeviceImage, 0, 3);
                            // Quick start is shown only when the connection info has a wifi
                            // signal, its variant is not "TH2" and it is not outdated. The same
                            // test recurs in every branch below.
                            if (connectInfo.wifi_signal != null && connectInfo.variant != "TH2" && !connectInfo.outdated) {
                                toolsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                                toolsgrid.Children.Add(this.quickStartLabel, 1, 4);
                                toolsgrid.Children.Add(this.quickStartImage, 0, 4);
                            }
                        } else {
                            // A null list clears the user session. The flag is raised before any
                            // storage change, so a throw later in this branch is not cleaned up a
                            // second time by the catch.
                            noCountriesHandled = true;
                            // With find-device left out, quick start takes row 3 instead of row 4.
                            if (connectInfo.wifi_signal != null && connectInfo.variant != "TH2" && !connectInfo.outdated) {
                                toolsgrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                                toolsgrid.Children.Add(this.quickStartLabel, 1, 3);
                                toolsgrid.Children.Add(this.quickStartImage, 0, 3);
                            }

                            // The user-level tokens are cleared here, and the identity token only
                            // if present, so what follows relies on client credentials.
                            CrossSecureStorage.Current.DeleteKey("userToken");
                            if (CrossSecureStorage.Current.HasKey("identityToken")) {
                                CrossSecureStorage.Current.DeleteKey("identityToken");
                            }

                            // This client-credential refresh is repeated in each branch. With an
                            // authToken stored, the country list is fetched again as a check. A
                            // null list, or any exception from the check, leads to authenticating
                            // with the stored client_id and client_secret. Without an authToken,
                            // it authenticates straight away.
                            if (CrossSecureStorage.Current.HasKey("authToken")) {
                                try {
                                    DalvotraWebServer countrycheck = await Task.Run(() => { return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/countries"); });
                                    if (countrycheck.countries == null) {
                                        string id = CrossSecureStorage.Current.GetValue("client_id");
                                        string secret = CrossSecureStorage.Current.GetValue("client_secret");
                                        tokenResponse resp = await Task.Run(() => { return DependencyService.Get<IAuth>().auth(id, secret); });

                                        // A new token is stored only if it is non-null and not the
                                        // literal "failed". Otherwise the previous authToken
                                        // stays.
                                        if (resp.access_token != null && !resp.access_token.Equals("failed")) {
                                            CrossSecureStorage.Current.SetValue("authToken", resp.access_token);
                                        }
                                    }
                                } catch {
                                    // A check that throws is treated like a null country list: a
                                    // new token is requested.
                                    string id = CrossSecureStorage.Current.GetValue("client_id");
                                    string secret = CrossSecureStorage.Current.GetValue("client_secret");
                                    tokenResponse resp = await Task.Run(() => { return DependencyService.Get<IAuth>().auth(id, secret); });

                                    if (resp.access_token != null && !resp.access_token.Equals("failed")) {
                                        CrossSecureStorage.Current.SetValue("authToken", resp.access_token);
                                    }
                                }
                            } else {
                                // No auth token is stored, so there is nothing to check and a
                                // token is requested directly.
                                string id = CrossSecureStorage.Current.GetValue("client_id");
                                string secret = CrossSecureStorage.Current.GetValue("client_secret");
                                tokenResponse resp = await Task.Run(() => { return DependencyService.Get<IAuth>().auth(id, secret); });

                                if (resp.access_token != null && !resp.access_token.Equals("failed")) {
                                    CrossSecureStorage.Current.SetValue("authToken", resp.access_token);
                                }
                            }
                        }
                    } catch {
                        // A failure raised inside the null-country branch finds its cleanup
                        // already done. Stopping here keeps storage from being cleared and quick
                        // start from being placed a second time.
                        if (noCountriesHandled) return;
                        // The first lookup threw, which is handled like a null list. Quick start
                        // goes to row 3, the user tokens are cleared, and the auth token is
                        // refreshed as above.
                        if (connectInfo.wifi_signal != null && connectInfo.variant != "TH2" && !connectInfo.outdated) {
                            toolsgrid.Children.Add(this.quickStartLabel, 1, 3);
                            toolsgrid.Children.Add(this.quickStartImage, 0, 3);
                        }

                        CrossSecureStorage.Current.DeleteKey("userToken");
                        if (CrossSecureStorage.Current.HasKey("identityToken")) {
                            CrossSecureStorage.Current.DeleteKey("identityToken");
                        }

                        if (CrossSecureStorage.Current.HasKey("authToken")) {
                            try {
                                DalvotraWebServer countrycheck = await Task.Run(() => { return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/countries"); });
                                if (countrycheck.countries == null) {
                                    string id = CrossSecureStorage.Current.GetValue("client_id");
                                    string secret = CrossSecureStorage.Current.GetValue("client_secret");
                                    tokenResponse resp = await Task.Run(() => { return DependencyService.Get<IAuth>().auth(id, secret); });

                                    if (resp.access_token != null && !resp.access_token.Equals("failed")) {
                                        CrossSecureStorage.Current.SetValue("authToken", resp.access_token);
                                    }
                                }
                            } catch {
                                string id = CrossSecureStorage.Current.GetValue("client_id");
                                string secret = CrossSecureStorage.Current.GetValue("client_secret");
                                tokenResponse resp = await Task.Run(() => { return DependencyService.Get<IAuth>().auth(id, secret); });

                                if (resp.access_token != null && !resp.access_token.Equals("failed")) {
                                    CrossSecureStorage.Current.SetValue("authToken", resp.access_token);
                                }
                            }
                        } else {
                            string id = CrossSecureStorage.Current.GetValue("client_id");
                            string secret = CrossSecureStorage.Current.GetValue("client_secret");
                            tokenResponse resp = await Task.Run(() => { return DependencyService.Get<IAuth>().auth(id, secret); });

                            if (resp.access_token != null && !resp.access_token.Equals("failed")) {
                                CrossSecureStorage.Current.SetValue("authToken", resp.access_token);
                            }
                        }
                    }

                } else {
                    // Without a userToken, find-device is never placed, so quick start takes row
                    // 3.
                    if (connectInfo.wifi_signal != null && connectInfo.variant != "TH2" && !connectInfo.outdated) {
                        toolsgrid.Children.Add(this.quickStartLabel, 1, 3);
                        toolsgrid.Children.Add(this.quickStartImage, 0, 3);
                    }

                    // The auth token is still checked and refreshed here, so client authentication
                    // is kept up with no user token stored.
                    if (CrossSecureStorage.Current.HasKey("authToken")) {
                        try {
                            DalvotraWebServer countrycheck = await Task.Run(() => { return DependencyService.Get<IGetDalvotraServerInformation>().GetDalvotraServerInformation("https://api.dalvotra.example/v2/locations/countries"); });
                            if (countrycheck.countries == null) {
                                string id = CrossSecureStorage.Current.GetValue("client_id");
                                string secret = CrossSecureStorage.Current.GetValue("client_secret");
                                tokenResponse resp = await Task.Run(() => { return DependencyService.Get<IAuth>().auth(id, secret); });

                                if (resp.access_token != null && !resp.access_token.Equals("failed")) {
                                    CrossSecureStorage.Current.SetValue("authToken", resp.access_token);
                                }
                            }
                        } catch {
                            string id = CrossSecureStorage.Current.GetValue("client_id");
                            string secret = CrossSecureStorage.Current.GetValue("client_secret");
                            tokenResponse resp = await Task.Run(() => { return DependencyService.Get<IAuth>().auth(id, secret); });

                            if (resp.access_token != null && !resp.access_token.Equals("failed")) {
                                CrossSecureStorage.Current.SetValue("authToken", resp.access_token);
                            }
                        }
                    } else {
                        string id = CrossSecureStorage.Current.GetValue("client_id");
                        string secret = CrossSecureStorage.Current.GetValue("client_secret");
                        tokenResponse resp = await Task.Run(() => { return DependencyService.Get<IAuth>().auth(id, secret); });

                        if (resp.access_token != null && !resp.access_token.Equals("failed")) {
                            CrossSecureStorage.Current.SetValue("authToken", resp.access_token);
                        }
                    }
                }
            } else {
                // With member_category false, only quick start is removed and placed again.
                // Find-device and the row definitions are left as they are.
                toolsgrid.Children.Remove(quickStartLabel);
                toolsgrid.Children.Remove(quickStartImage);
                // Quick start returns to row 3 under the same wifi, variant and outdated test.
                if (connectInfo.wifi_signal != null && connectInfo.variant != "TH2" && !connectInfo.outdated) {
                    toolsgrid.Children.Add(this.quickStartLabel, 1, 3);
                    toolsgrid.Children.Add(this.quickStartImage, 0, 3);
                }
            }
        }
    }
}
