/*
 * Finds nearby devices through App.deviceManager, shows them as a list of WGDevice entries and
 * connects the one the user picks. The constructor attaches a handler to the manager's
 * found-device event. That handler stores each new device by DeviceID and rebuilds the whole list
 * from the dictionary. When an ID is already known, the handler raises the list event again with
 * the last list it built. StartDiscovery clears the dictionary before each scan, and Refresh also
 * removes the devices the manager holds. UserSelected looks up the chosen entry by ID and asks the
 * manager to connect it.
 */
using System;
using System.Collections.Generic;
using Dalvotra.BluetoothViews;
using Dalvotra.Models;
using Dalvotra.Models.Bluetooth.Interfaces;
using Dalvotra.Models.Dalvotra.Device.SmartWave;
using Dalvotra.Models.Dalvotra.WDAL;
using Xamarin.Forms;

namespace Dalvotra.ViewModels
{
    public class BTDeviceFinderViewModel 
    {
        #region EVENTS

        public event ConnectedDevice OnConnectedDevice;
        public event UpdatedDiscoveredDeviceList OnUpdatedDiscoveredDeviceList;
        #endregion

        #region VARIABLES
        /// <summary>
        /// Keyed by DeviceID, so a device reported many times during a scan appears once.
        /// </summary>
        Dictionary<string, IDalvotraDevice> discoveredDevices = new Dictionary<string, IDalvotraDevice>();

        /// <summary>
        /// Last list built by the handler; it is re-sent as-is when a known device is reported
        /// again, and it is null until the first new device arrives.
        /// </summary>
        List<WGDevice> updatedList;
        #endregion

        public BTDeviceFinderViewModel()
        {
            SetupHandlers();
        }

        public void Refresh()
        {
            // Clears the manager's devices before the local dictionary, so that neither side holds
            // entries from the previous scan.
            App.deviceManager.RemoveDevices();
            discoveredDevices.Clear();
            StartDiscovery();
        }

        void SetupHandlers()
        {
            // Runs for every found-device report. Each new device rebuilds the list from scratch,
            // so the entries follow the dictionary's enumeration order.
            App.deviceManager.OnFoundDalvotraDevice += (IDalvotraDevice device) =>
            {

                if (discoveredDevices.ContainsKey(device.DeviceID) == true) 
                {
                    OnUpdatedDiscoveredDeviceList?.Invoke(updatedList);
                    return;
                }
                discoveredDevices[device.DeviceID] = device;
                updatedList = new List<WGDevice>();
                foreach (KeyValuePair<string, IDalvotraDevice> kvp in discoveredDevices)
                {
                    // Only these three types become list entries; a device of any other Type is
                    // still stored in the dictionary but is not shown.
                    switch(kvp.Value.Type)
                    {
                        case Models.Dalvotra.Enums.DalvotraDevice.SLMPro:
                        {
                            // SLMPro entries use the type name as the display name and carry no
                            // MAC address; like the others, WgShortId is the first 12 characters
                            // of DeviceID.
                            updatedList.Add(new WGDevice
                            {
                                WgDeviceId = kvp.Value.DeviceID,
                                WgDeviceIcon = ImageSource.FromResource("Dalvotra.images.SLMProButton.png"),
                                WgDeviceName = kvp.Value.Type.ToString(),
                                WgShortId = kvp.Value.DeviceID.Substring(0, 12),
                                DeviceType = Models.Dalvotra.Enums.DalvotraDevice.SLMPro
                            });
                        }
                        break;
                        case Models.Dalvotra.Enums.DalvotraDevice.SmartWave:
                        {

                            var imgsrc = ImageSource.FromResource("Dalvotra.images.DalvotraGenericThumb.png");
                            // A thumbnail of "N/A" keeps the bundled generic image; any other
                            // value is appended to a remote image path and loaded from there.
                            if(kvp.Value.thumbnail.Equals("N/A") == false)
                            {
                                imgsrc = ImageSource.FromUri(new Uri("https://cdn.example/images/" + kvp.Value.thumbnail));
                            }
                            updatedList.Add(new WGDevice
                            {
                                WgDeviceId = kvp.Value.DeviceID,
                                WgDeviceIcon = imgsrc,
                                WgDeviceName = kvp.Value.Name.ToString(),
                                WgShortId = kvp.Value.DeviceID.Substring(0, 12),
                                WgMacAddress = kvp.Value.MacAddress,
                                DeviceType = Models.Dalvotra.Enums.DalvotraDevice.SmartWave
                            });
                        }
                        break;
                        case Models.Dalvotra.Enums.DalvotraDevice.Traveler:
                        {
                            // Traveler entries always use the bundled generic image.
                            var travImgSrc = ImageSource.FromResource("Dalvotra.images.DalvotraGenericThumb.png"); 
                            updatedList.Add(new WGDevice
                            {
                                WgDeviceId = kvp.Value.DeviceID,
                                WgDeviceIcon = travImgSrc,
                                WgDeviceName = kvp.Value.Name.ToString(),
                                WgShortId = kvp.Value.DeviceID.Substring(0, 12),
                                WgMacAddress = kvp.Value.MacAddress,
                                DeviceType = Models.Dalvotra.Enums.DalvotraDevice.Traveler
                            });
                        }
                        break;      
                    }
                }
                OnUpdatedDiscoveredDeviceList?.Invoke(updatedList);
            };
        }


        public void StartDiscovery()
        {
            discoveredDevices.Clear();
            App.deviceManager.FindDalvotraDevices(ScanMode.UserInitiated);
        }

        public void UserSelected(WGDevice device)
        {
            // The callback is marshalled to the main thread before raising OnConnectedDevice. It
            // compares IDs so that only a connection of the device picked here raises the event.
            ConnectedDalvotraDevice connectedDalvotraDevice = new ConnectedDalvotraDevice((IDalvotraDevice _device) =>
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    Console.WriteLine("Connected Device in View Model");
                    if (_device.DeviceID == device.WgDeviceId) 
                    {
                        Console.WriteLine("Connected Device in View Model  ID MATCHES");
                        OnConnectedDevice?.Invoke();
                    }
                });
            });
            // Nothing is connected if the selected device is no longer in the dictionary, for
            // example after a Refresh cleared it.
            if (!discoveredDevices.TryGetValue(device.WgDeviceId, out IDalvotraDevice d))
                return;
            // The manager calls the callback above once a connection completes.
            App.deviceManager.ConnectDalvotraDevice(d, connectedDalvotraDevice);
        }
    }
}
