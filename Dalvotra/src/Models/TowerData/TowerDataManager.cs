/*
 * Keeps the list of nearby broadcast towers in step with the device location or with a location
 * set by hand. Location updates from LocationManager, or calls that pass a serial number, start a
 * RestService tower request. The request's callback hands the rows to SetInitialTowerData, which
 * builds Tower objects and publishes them through localTowerData and OnLocalTowerDataUpdated. It
 * then fills in network and show images as downloads return, republishing after each one. The
 * initialDataSet and processingTowerData flags, a flag that stops location-driven fetches, and the
 * pendingTowerDataEvent queue decide whether a response is applied, deferred or ignored.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Dalvotra.Models.Location;
using Dalvotra.Models.ServerComms;
using Xamarin.Essentials;

namespace Dalvotra.Models.TowerData
{
    public class TowerDataManager
    {
        /// <summary>
        /// Serial number sent with location-driven requests; the handler in SetupHandlers and
        /// UpdateLocalTowerData() fetch only while it is not null, and each serial-taking method
        /// overwrites it.
        /// </summary>
        private string TitanTVSerialNum = "";
        //Towers from direct request that get assets and images
        private ConcurrentDictionary<string, TowerData> mappedTowerData = new ConcurrentDictionary<string, TowerData>();

        //Properties
        public Xamarin.Essentials.Location towerOrigin;

        /// <summary>
        /// Published list that OnLocalTowerDataUpdated carries; ProcessMappedData clears and
        /// refills it from initialLocalTowerData, so changes made directly to it are lost on the
        /// next republish.
        /// </summary>
        public ObservableCollection<Tower> localTowerData;
        /// <summary>
        /// Towers of the last applied response in response order; their Tower objects are the same
        /// ones held in mappedTowerData, so image updates made through the map show up here.
        /// </summary>
        public List<Tower> initialLocalTowerData;
        /// <summary>
        /// Once true, location updates no longer move the origin or trigger fetches; no member of
        /// this class sets it back to false.
        /// </summary>
        private bool useManualLocation;

        /// <summary>
        /// Handlers queued by a response that arrived while SetInitialTowerData was running; they
        /// are replayed at its end.
        /// </summary>
        private PendingTowerDataEvent pendingTowerDataEvent;

        //Events
        public event TowerDataOriginSet OnTowerDataOriginSet;

        public event LocalTowerDataUpdated OnLocalTowerDataUpdated;

        //Objects
        public LocationManager locationManager;

        /// <summary>
        /// Set once a serial-based load has come back with towers; after that, location updates only
        /// move the origin and no longer trigger a fetch.
        /// </summary>
        private bool updatedTitanTVData;
        /// <summary>
        /// Guard in SetInitialTowerData: after one response is applied, later ones are ignored
        /// until a caller resets this to false, as the serial-taking methods do.
        /// </summary>
        private bool initialDataSet;
        /// <summary>
        /// True only while SetInitialTowerData runs; response callbacks that see it set queue their
        /// work on pendingTowerDataEvent instead of applying it at once.
        /// </summary>
        private bool processingTowerData;

        /// <summary>
        /// Handlers are attached before monitoring starts so that the first location update already
        /// reaches the handler in SetupHandlers.
        /// </summary>
        public TowerDataManager()
        {
            localTowerData = new ObservableCollection<Tower>();
            locationManager = new LocationManager();
            initialLocalTowerData = new List<Tower>();
            SetupHandlers();
            locationManager.StartMonitoringLocation();
        }

        /// <summary>
        /// Asks the location manager for a fresh location; any update it produces goes through the
        /// OnLocationUpdated handler, which may start a fetch.
        /// </summary>
        public void RefreshData()
        {
            Console.WriteLine("DEBUG MAPS: REFRESH DATA TOWER DATA MANAGER");
            locationManager.Refresh();
        }

        /// <summary>
        /// Switches to a fixed location: clears all tower lists, makes the given location the
        /// origin and requests towers around it with the given serial number; location updates are
        /// ignored from then on.
        /// </summary>
        public void SetManualLocation(Xamarin.Essentials.Location location, string serialNumber)
        {
            TitanTVSerialNum = serialNumber;
            // initialDataSet is reset before the null check, so even when no location is given the
            // next response to arrive is applied.
            initialDataSet = false;
            if (location == null)
            {
                return;
            }
            Console.WriteLine("Set manual location");
            useManualLocation = true;
            mappedTowerData.Clear();
            localTowerData.Clear();
            initialLocalTowerData.Clear();
            towerOrigin = location;
            RestService.TowerDataByLatLon(location.Latitude.ToString(CultureInfo.InvariantCulture), location.Longitude.ToString(CultureInfo.InvariantCulture), 70, serialNumber, (towerData) =>
            {
                // If another response is being applied right now, this one is queued and replayed
                // when that call finishes.
                if (processingTowerData == true)
                {
                    pendingTowerDataEvent += () => { SetInitialTowerData(towerData); };
                }
                else
                {
                    SetInitialTowerData(towerData);
                }
            });
        }

        /// <summary>
        /// Outcome of the WithResult methods; errorCode is left null on success.
        /// </summary>
        public class TowerResponse
        {
            public bool isSuccessful { get; set; }
            public string errorCode { get; set; }
        }

        /// <summary>
        /// Like SetManualLocation but reports the outcome, and clears the lists and moves the
        /// origin only once a usable response arrives, so a refused request leaves the current
        /// towers in place. Error codes are "No serial number", "No Location", "Null Tower Data",
        /// or the band of the first row when its callsign is "failed" or "error".
        /// </summary>
        public async Task<TowerResponse> SetManualLocationWithResult(Xamarin.Essentials.Location location, string serialNumber)
        {
            TowerResponse tempResponse = new TowerResponse() { isSuccessful = false, errorCode = "No serial number" };
            if (serialNumber == null)
            {
                return tempResponse;
            }
            TitanTVSerialNum = serialNumber;
            initialDataSet = false;

            // errorCode is changed after the serial check, so each early return carries the reason
            // that applies.
            tempResponse.errorCode = "No Location";
            if (location == null)
            {
                return tempResponse;
            }

            tempResponse = new TowerResponse() { isSuccessful = false };
            await RestService.TowerDataByLatLon(location.Latitude.ToString(CultureInfo.InvariantCulture), location.Longitude.ToString(CultureInfo.InvariantCulture), 70, serialNumber, (towerData) =>
            {
                if (towerData != null)
                {
                    // The first row doubles as a status row: a callsign of "failed" or "error"
                    // marks a refused request, and its band holds the error code.
                    if (towerData[0].callsign != "failed" && towerData[0].callsign != "error")
                    {

                        // When deferred, isSuccessful is set only when the queued handler runs,
                        // after the current SetInitialTowerData call finishes.
                        if (processingTowerData == true)
                            {
                                pendingTowerDataEvent += () => { 
                                    Console.WriteLine("Set manual location");
                                    useManualLocation = true;
                                    mappedTowerData.Clear();
                                    localTowerData.Clear();
                                    initialLocalTowerData.Clear();
                                    towerOrigin = location;
                                    SetInitialTowerData(towerData);
                                    tempResponse.isSuccessful = true;
                                };
                            }
                            else
                            {
                                Console.WriteLine("Set manual location");
                                useManualLocation = true;
                                mappedTowerData.Clear();
                                localTowerData.Clear();
                                initialLocalTowerData.Clear();
                                towerOrigin = location;

                                SetInitialTowerData(towerData);
                                tempResponse.isSuccessful = true;
                            }
                    }
                    else
                    {
                        tempResponse.isSuccessful = false;
                        tempResponse.errorCode = towerData[0].band;
                    }
                }
                else
                {
                    tempResponse.isSuccessful = false;
                    tempResponse.errorCode = "Null Tower Data";
                }
            });
            return tempResponse;
        }

        /// <summary>
        /// Wires location updates: a manual location blocks them entirely; otherwise each one
        /// becomes the new origin, starts a fetch until a serial-based load has succeeded, and is
        /// passed on through OnTowerDataOriginSet.
        /// </summary>
        private void SetupHandlers()
        {
            locationManager.OnLocationUpdated += (location) =>
            {
                if (useManualLocation == true)
                {
                    return;
                }
                Console.WriteLine("Origin set in tower data manager");
                towerOrigin = location;
                // A refused response leaves this flag false (see UpdateLocalTowerData()), so each
                // later update tries the fetch again.
                if (updatedTitanTVData == false)
                {
                    if (TitanTVSerialNum != null)
                    {
                        UpdateLocalTowerData();
                    }
                }

                OnTowerDataOriginSet?.Invoke(location);
            };
        }

        /// <summary>
        /// Requests towers around the given location and applies them through SetInitialTowerData,
        /// which ignores them if data is already set; unlike the parameterless overload it does not
        /// mark a serial-based load as done.
        /// </summary>
        private void UpdateLocalTowerData(Xamarin.Essentials.Location location, string serialNumber)
        {
            RestService.TowerDataByLatLon(location.Latitude.ToString(CultureInfo.InvariantCulture), location.Longitude.ToString(CultureInfo.InvariantCulture), 70, serialNumber, (towerData) =>
            {
                SetInitialTowerData( towerData);
            });
        }

        /// <summary>
        /// Fetches towers around the last known location with the stored serial number; nothing
        /// happens without a location. It does not clear the lists, so a response is applied only
        /// if initialDataSet is still false.
        /// </summary>
        public void UpdateLocalTowerData()
        {
            if (locationManager.lastKnownLocation != null)
            {
                if (TitanTVSerialNum != null)
                {
                    RestService.TowerDataByLatLon(locationManager.lastKnownLocation.Latitude.ToString(CultureInfo.InvariantCulture), locationManager.lastKnownLocation.Longitude.ToString(CultureInfo.InvariantCulture), 70, TitanTVSerialNum, (towerData) =>
                    {
                        // A refused load (no token yet at a first start) is not kept; the towers
                        // are asked again once the app has its token.
                        if (towerData[0].callsign == "failed" || towerData[0].callsign == "error")
                            return;
                        updatedTitanTVData = true;
                        SetInitialTowerData( towerData);
                    });
                }
            }
        }
        /// <summary>
        /// Stores the serial number and reloads towers for the last known location, replacing
        /// whatever was shown before.
        /// </summary>
        public void UpdateLocalTowerData(string serialNumber)
        {
            TitanTVSerialNum = serialNumber;
            if (locationManager.lastKnownLocation != null)
            {
                RestService.TowerDataByLatLon(locationManager.lastKnownLocation.Latitude.ToString(CultureInfo.InvariantCulture), locationManager.lastKnownLocation.Longitude.ToString(CultureInfo.InvariantCulture), 70, serialNumber, (towerData) =>
                {
                    updatedTitanTVData = true;
                    // Reset and clearing happen inside the callback, just before applying, so the
                    // old towers stay visible until the new response arrives.
                    initialDataSet = false;
                    mappedTowerData.Clear();
                    localTowerData.Clear();
                    initialLocalTowerData.Clear();
                    SetInitialTowerData( towerData);
                });
            }
        }

        /// <summary>
        /// Reloads towers for a new serial number and reports the outcome. It uses the last known
        /// location or, when there is none, asks the Geolocator plugin for a position and stores
        /// that position as the last known location on success. Location failures are reported as
        /// "Null location using plugin".
        /// </summary>
        public async Task<TowerResponse> UpdateLocalTowerDataWithResult(string serialNumber)
        {
            if (serialNumber == null)
            {
                return new TowerResponse() { isSuccessful = false, errorCode = "No serial number" };
            }
            TitanTVSerialNum = serialNumber;

            // Lists are cleared before any request, so a failed request leaves no towers shown.
            mappedTowerData.Clear();
            localTowerData.Clear();
            initialLocalTowerData.Clear();

            TowerResponse tempResponse = new TowerResponse() { isSuccessful = false };
            if (locationManager.lastKnownLocation != null)
            {
                try
                {
                    await RestService.TowerDataByLatLon(locationManager.lastKnownLocation.Latitude.ToString(CultureInfo.InvariantCulture), locationManager.lastKnownLocation.Longitude.ToString(CultureInfo.InvariantCulture), 70, serialNumber, (towerData) =>
                    {
                        if (towerData != null)
                        {
                            if (towerData[0].callsign != "failed" && towerData[0].callsign != "error")
                            {
                                updatedTitanTVData = true;
                                initialDataSet = false;
                                towerOrigin = locationManager.lastKnownLocation;

                                SetInitialTowerData(towerData);
                                tempResponse.isSuccessful = true;
                            }
                            else
                            {
                                tempResponse.isSuccessful = false;
                                tempResponse.errorCode = towerData[0].band;
                            }
                        }
                        else
                        {
                            tempResponse.isSuccessful = false;
                            tempResponse.errorCode = "Null Tower Data";
                        }
                    });
                    return tempResponse;
                }
                catch (NullReferenceException E)
                {
                    tempResponse.isSuccessful = false;
                    tempResponse.errorCode = "Null location using plugin";
                    return tempResponse;
                }
            }
            else
            {
                try
                {
                    // Waits at most 10 seconds; a TaskCanceledException from this call is reported
                    // as a missing location.
                    Plugin.Geolocator.Abstractions.Position position = await Plugin.Geolocator.CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
                    Plugin.Geolocator.Abstractions.Position userLocation;
                    userLocation = position;

                    if (userLocation != null)
                    {
                        try
                        {
                            await RestService.TowerDataByLatLon(userLocation.Latitude.ToString(CultureInfo.InvariantCulture), userLocation.Longitude.ToString(CultureInfo.InvariantCulture), 70, serialNumber, (towerData) =>
                                {
                                    if (towerData != null)
                                    {
                                        if (towerData[0].callsign != "failed" && towerData[0].callsign != "error")
                                        {
                                            updatedTitanTVData = true;
                                            initialDataSet = false;

                                            SetInitialTowerData( towerData);

                                            tempResponse.isSuccessful = true;

                                            // The plugin position is stored as a
                                            // Xamarin.Essentials Location on
                                            // App.towerDataManager's location manager, and
                                            // towerOrigin is then read from this instance's
                                            // locationManager.
                                            App.towerDataManager.locationManager.lastKnownLocation = new Xamarin.Essentials.Location(userLocation.Latitude, userLocation.Longitude);
                                            towerOrigin = locationManager.lastKnownLocation;
                                        }
                                        else
                                        {
                                            tempResponse.isSuccessful = false;
                                            tempResponse.errorCode = towerData[0].band;
                                        }
                                    }
                                    else
                                    {
                                        tempResponse.isSuccessful = false;
                                        tempResponse.errorCode = "Null Tower Data";
                                    }
                                });
                            return tempResponse;
                        }
                        catch (NullReferenceException E)
                        {
                            tempResponse.isSuccessful = false;
                            tempResponse.errorCode = "Null location using plugin";
                            return tempResponse;
                        }
                    }
                    else
                    {
                        tempResponse.isSuccessful = false;
                        tempResponse.errorCode = "Null location using plugin";
                        return tempResponse;
                    }
                }
                catch (TaskCanceledException E)
                {
                    tempResponse.isSuccessful = false;
                    tempResponse.errorCode = "Null location using plugin";
                    return tempResponse;
                }
            }
        }

        /// <summary>
        /// Applies one response: turns each row into a Tower without images or shows, publishes the
        /// list at once, starts image downloads that republish as they arrive, and replays any
        /// queued handlers. Example: two rows give keys "0" and "1" in mappedTowerData, two entries
        /// in initialLocalTowerData and one immediate OnLocalTowerDataUpdated with two towers.
        /// </summary>
        private void SetInitialTowerData(List<TowerResponseData> data)
        {
            // A null response, or one arriving after data is already set, is dropped; callers that
            // want a replacement reset initialDataSet first.
            if(initialDataSet == true || data == null)
            {
                return;
            }
            processingTowerData = true;
            initialDataSet = true;
            Console.WriteLine($"Set initial tower data without images ================ Number of towers {data.Count}");
            int count = 0;
            foreach (TowerResponseData tower in data)
            {
                // The url fields of the row are not copied; the image download reads them from the
                // row kept next to the Tower in mappedTowerData.
                Tower newTower = new Tower()
                {
                    band = tower.band,
                    callsign = tower.callsign,
                    channel = tower.channel,
                    city = tower.city,
                    distance = tower.distance,
                    id = tower.id,
                    latitude = tower.latitude,
                    longitude = tower.longitude,
                    network = tower.network,
                    vchannel = tower.vchannel,
                    rfchannel = tower.rfchannel,
                    shows = new List<Show>()
                };
                // Keys are the row positions as strings, so a later response reuses "0", "1" and
                // so on and overwrites same-position entries.
                mappedTowerData[$"{count}"] = new TowerData { tower = newTower, responseData = tower };
                
                initialLocalTowerData.Add( newTower );
                count++;
            }
            ProcessMappedData();

            // PopulateImageData is async void, so control comes back here at its first pending
            // download and processingTowerData is cleared while downloads may still be running.
            PopulateImageData(mappedTowerData);
            processingTowerData = false;
            if(pendingTowerDataEvent != null)
            {
                // The queue is emptied before the handlers run, so each one is replayed once.
                PendingTowerDataEvent pending = pendingTowerDataEvent;
                pendingTowerDataEvent = null;
                pending?.Invoke();
            }
        }

        /// <summary>
        /// Walks every entry of mappedTowerData: a well-formed absolute network URL is downloaded
        /// into networkImage, otherwise the embedded parking_32 image is used. Each show with a
        /// well-formed URL joins its tower only after its image arrives, and shows without one are
        /// never added. Each completed download republishes the list through ProcessMappedData.
        /// </summary>
        private async void PopulateImageData(ConcurrentDictionary<string, TowerData> mappedData)
        {
            Console.WriteLine("Request Completed, process data");
            foreach (KeyValuePair<string, TowerData> entry in mappedTowerData)
            {
                Console.WriteLine("Signal Strength:");
                if (Uri.IsWellFormedUriString(entry.Value.responseData.url, UriKind.Absolute))
                {
                    await RestService.DownloadImage(entry.Value.responseData.url, (downloadedImage) =>
                    {
                        entry.Value.tower.networkImage = downloadedImage;
                        ProcessMappedData();
                    });
                }
                else
                {
                    entry.Value.tower.networkImage = Xamarin.Forms.ImageSource.FromResource("Dalvotra.images.parking_32.png");
                }
                if (entry.Value.responseData.shows != null)
                {
                    foreach (global::Dalvotra.Models.ServerComms.ShowData responseData in entry.Value.responseData.shows)
                    {
                        Show newShow = new Show()
                        {
                            title = responseData.title
                        };
                        bool ChildURIIsValid = Uri.IsWellFormedUriString(responseData.url, UriKind.Absolute);
                        Console.WriteLine("Show URL: " + responseData.url);
                        if (ChildURIIsValid)
                        {
                            await RestService.DownloadImage(responseData.url, (downloadedImage) =>
                            {
                                newShow.image = downloadedImage;
                                entry.Value.tower.shows.Add(newShow);
                                Console.WriteLine("Show added to tower updated");
                                ProcessMappedData();
                            });
                        }
                    }
                }
            }   
        }

        /// <summary>
        /// Republishes by clearing localTowerData and re-adding every tower from
        /// initialLocalTowerData, then raising OnLocalTowerDataUpdated with that same collection;
        /// observers of the ObservableCollection see a reset followed by one add per tower.
        /// </summary>
        private void ProcessMappedData()
        {
            localTowerData.Clear();
            foreach (Tower tower in initialLocalTowerData)
            {
                localTowerData.Add(tower);
            }

            OnLocalTowerDataUpdated?.Invoke( localTowerData );
        }
        /// <summary>
        /// Builds towers straight into localTowerData: a tower with a well-formed network URL is
        /// added only when its image download calls back, others at once with the embedded
        /// parking_32 image; shows join their tower as their images arrive. OnLocalTowerDataUpdated
        /// is raised once after the loop.
        /// </summary>
        private async void ProcessTowerData(List<TowerResponseData> data)
        {
            Console.WriteLine("Request Completed, process data");
            foreach (TowerResponseData tower in data)
            {
                Tower newTower = new Tower()
                {
                    band = tower.band,
                    callsign = tower.callsign,
                    channel = tower.channel,
                    city = tower.city,
                    distance = tower.distance,
                    id = tower.id,
                    latitude = tower.latitude,
                    longitude = tower.longitude,
                    network = tower.network,
                    vchannel = tower.vchannel,
                    shows = new List<Show>()
                };
                Console.WriteLine("Signal Strength:");
                bool isValid = Uri.IsWellFormedUriString(tower.url, UriKind.Absolute);
                if(isValid)
                {
                    await RestService.DownloadImage(tower.url, (downloadedImage) =>
                    {
                        newTower.networkImage = downloadedImage;
                        localTowerData.Add(newTower);
                    });
                }
                else
                {
                    newTower.networkImage = Xamarin.Forms.ImageSource.FromResource("Dalvotra.images.parking_32.png");
                    localTowerData.Add(newTower);
                }
                if (tower.shows != null)
                {
                    foreach (global::Dalvotra.Models.ServerComms.ShowData responseData in tower.shows)
                    {
                        Show newShow = new Show()
                        {
                            title = responseData.title
                        };
                        bool ChildURIIsValid = Uri.IsWellFormedUriString(responseData.url, UriKind.Absolute);
                        Console.WriteLine("Show URL: " + responseData.url);
                        if (ChildURIIsValid)
                        {
                            await RestService.DownloadImage(responseData.url, (downloadedImage) =>
                            {
                                newShow.image = downloadedImage;
                                newTower.shows.Add(newShow);
                                Console.WriteLine("Show added to tower updated");
                            });
                        }
                    }
                }
            }
            OnLocalTowerDataUpdated?.Invoke(localTowerData);
        }

        /// <summary>
        /// Pairs the displayed Tower with the response row it came from, so image URLs stay
        /// reachable; the struct is stored by value, but the Tower inside is a shared reference, so
        /// setting its images changes the tower in initialLocalTowerData too.
        /// </summary>
        private struct TowerData
        {
            public Tower tower;
            public TowerResponseData responseData;
        }
    }
}
