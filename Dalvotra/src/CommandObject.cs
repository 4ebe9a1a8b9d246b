/*
 * Defines the command shapes sent to a unit. CommandObject is one flat bag in which a caller fills
 * only the members for the action it wants. CommandG3 and CommandTrav instead pair a resourceid
 * with a nested per-model command object. None of the classes has methods, constructors or
 * initializers, so every member of a new instance starts null and no value is checked here.
 * WifiConnectInformation is reused as both ConnectToWifi and UpdateSoftwareAtmel, and
 * DeviceInformation carries ChangeNetworkAtmel for both wrappers.
 */
namespace Dalvotra
{
    /// <summary>
    /// Every member but ConnectToWifi is a string, even Channel and GpsRate, so this type imposes
    /// no format or range on any value; parsing and checks fall to the code that fills or reads it.
    /// </summary>
    public class CommandObject
    {
        public string resourceid { get; set; }
        public string InternetSource { get; set; }
        public string CommandDestination { get; set; }
        public string DestinationIP { get; set; }
        /// <summary>
        /// admin_Password and AdminPassword further down are two separate properties, so setting
        /// one leaves the other unchanged.
        /// </summary>
        public string admin_Password { get; set; }
        public string ChangeAdminPassword { get; set; }
        public string ChangeNetwork { get; set; }
        public string Enable { get; set; }
        public string SSID { get; set; }
        public string Key { get; set; }
        public string Encrypt { get; set; }
        public string Hidden { get; set; }
        public string Channel { get; set; }
        public string ChangeAddress { get; set; }
        public string ScanWifi { get; set; }
        /// <summary>
        /// The only structured member: SSID, Encrypt and Key travel together in a
        /// WifiConnectInformation, apart from the flat SSID, Key and Encrypt strings above.
        /// </summary>
        public WifiConnectInformation ConnectToWifi { get; set; }
        public string CheckForSoftware { get; set; }
        public string UpdateSoftware { get; set; }
        public string CheckForModemSoftware { get; set; }
        public string UpdateModemSoftware { get; set; }
        public string QuickSetup { get; set; }
        public string AdminPassword { get; set; }
        public string ForgetWifi { get; set; }
        public string RestartUnit { get; set; }
        public string RestoreFactoryDefaults { get; set; }
        public string GetSavedNetworks { get; set; }
        public string DeleteAllSavedNetworks { get; set; }
        public string DeleteSavedNetwork { get; set; }
        public string UpdateSavedNetwork { get; set; }
        /// <summary>
        /// ssid, key, encryption and autoconnect match the names of the first four SavedNetworks
        /// members and are distinct from SSID and Key above, because C# property names are
        /// case-sensitive.
        /// </summary>
        public string ssid { get; set; }
        public string key { get; set; }
        public string encryption { get; set; }
        public string autoconnect { get; set; }
       
        
        public string ConnectToSavedNetwork { get; set; }
        public string SetGpsRate { get; set; }
        public string GpsRate { get; set; }
        public string WifiOnly { get; set; }
        public string SetAPN { get; set; }
        public string APN { get; set; }
        public  string Carrier { get; set; }
        public string Provider { get; set; }
        public string Plan { get; set; }
        public string GetSyslog { get; set; }

        public string GetSensors { get; set; }

    }

    public class SavedNetworks {
        public string ssid { get; set; }
        public string key { get; set; }
        public string encryption { get; set; }
        public string autoconnect { get; set; }
        public string ignore { get; set; }
        public string quality { get; set; }
        public string signal { get; set; }
    }
   
    public class WifiConnectInformation
    {

        public string SSID { get; set; }
        public string Encrypt { get; set; }
        public string Key { get; set; }
    }
    
    public class QuickSetupCommand{

        public string ChangeAdminPassword { get; set; }
        public string SSID { get; set; }
        public string Key { get; set; }

    }

    public class CommandG3
    {
        public string resourceid { get; set; }
        public G3CommandObject G3CommandObject { get; set; }
    }

    public class CommandTrav
    {
        public string resourceid { get; set; }
        public TravCommandObject TravCommandObject { get; set; }
    }

    /// <summary>
    /// Holds the same three members as G3CommandObject plus a free-form Command string; the two
    /// types share no base class, so a change to one does not reach the other.
    /// </summary>
    public class TravCommandObject
    {
        public string ScanWifi { get; set; }
        public DeviceInformation ChangeNetworkAtmel { get; set; }

        public WifiConnectInformation UpdateSoftwareAtmel { get; set; }
        public string Command { get; set; }
    }
   
    public class G3CommandObject
    {
        public string ScanWifi { get; set; }
        public DeviceInformation ChangeNetworkAtmel { get; set; }

        public WifiConnectInformation UpdateSoftwareAtmel { get; set; }
    }
    
    public class DeviceInformation {
        public string SSID { get; set; }
        public string Encrypt { get; set; }
        public string Key { get; set; }
       
        public string Channel { get; set; }
        public string WiFiRegion { get; set; }
    }
}
