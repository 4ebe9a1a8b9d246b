/*
 * Describes a unit's status: identity and versions, signal and internet state, GPS fix, data plan,
 * per-interface settings under auth, last error details and Wi-Fi scan results. ConnectInformation
 * is the root and reaches every type here except DebugArray, DebugMSGS, OutdatedConnectInfo and
 * oduboard, which stand apart. Nothing here has behavior or initializers, so any member left
 * unfilled stays null, and a reader must check nested objects such as board or gps for null before
 * reading their members.
 */
namespace Dalvotra
{
    public class ConnectInformation
    {
        public string model { get; set; }
        /// <summary>
        /// outdated is the one bool on this type; every other scalar is a string, including signal
        /// levels and versions, so comparing them numerically needs parsing first.
        /// </summary>
        public bool outdated { get; set; }
        public string IP { get; set; }
        /// <summary>
        /// The unit's own network name, read from its QR code by the code scanner page.
        /// </summary>
        public string SSID { get; set; }
        public string wifi_signal { get; set; }
        public string modem_signal { get; set; }
        public string internet_status { get; set; }
        public string current_connection { get; set; }
        public string ValidPassword { get; set; }
        /// <summary>
        /// board and board_odu share the ConnectBuild shape, so each is described by the same
        /// firmware, bootloader, serial_no, macaddr and version fields.
        /// </summary>
        public ConnectBuild board { get; set; }
        public DataPlan subscription { get; set; }
        public Auth auth { get; set; }
        public string InternetSource { get; set; }
        public string admin_Password { get; set; }
        public string policy { get; set; }
        public string product { get; set; }
        public string factory_settings { get; set; }
        public ConnectBuild board_odu { get; set; }
        public GlobalPS gps { get; set; }
        public string app_version { get; set; }
        public string boot_version { get; set; }
        public string wifi_version { get; set; }
        public string mac_address { get; set; }
        /// <summary>
        /// Uses the same ScanResponse element type as ResponseObject.scan, so scan results have one
        /// shape in either place.
        /// </summary>
        public ScanResponse[] scan { get; set; }
        public string lasterror { get; set; }
        public string errorcause { get; set; }
        public string errorfix { get; set; }
        public string variant { get; set; }
        // This is the API version that the unit is running.
        public string api_version { get; set; }

    }

    public class DebugArray
    {
        public DebugMSGS[] debugmsgs { get; set; }

    }

    public class DebugMSGS
    {
        public string c_s { get; set; }
        public string s_s { get; set; }
        public string e_s { get; set; }
        public string m_t { get; set; }
        public string lvl { get; set; }
        public string tm { get; set; }
    }

   public class ConnectBuild
    {
        public string firmware { get; set; }
        public string bootloader { get; set; }
        public string serial_no { get; set; }
        public string macaddr { get; set; }
        public string version { get; set; }
    }

    /// <summary>
    /// Every GPS value, latitude, longitude, speed and satellites included, is a string that a
    /// consumer must parse before any arithmetic.
    /// </summary>
    public class GlobalPS
    {
        public string heading { get; set; }
        public string date { get; set; }
        public string altitude { get; set; }
        public string hdop { get; set; }
        public string time { get; set; }
        public string fix { get; set; }
        public string speed { get; set; }
        public string latitude { get; set; }
        public string satellites { get; set; }
        public string longitude { get; set; }
        public string gpsrate { get; set; }
        public string tracking { get; set; }
        public string wifi_only { get; set; }
    }

    public class DataPlan
    {
        public string percent_available { get; set; }
        public string rate_plan { get; set; }
        public string plan_used { get; set; }
        public string plan_left { get; set; }

    }

    /// <summary>
    /// Four of the six slots reuse Sta2ghz, so the 5 GHz and guest entries carry exactly the same
    /// ssid, encrypt and disabled fields as the 2 GHz ones.
    /// </summary>
    public class Auth
    {
        public Modem modem { get; set; }
        public Sta2ghz sta2ghz { get; set; }
        public Sta2ghz wifi2ghz { get; set; }
        public Sta2ghz wifi5ghz { get; set; }
        public Sta2ghz guest2ghz { get; set; }
        public Ethernet ether { get; set; }
    }

    public class Modem
    {
        public string iccid { get; set; }
        public string provider { get; set; }
        public string imsi { get; set; }
        public string firmware { get; set; }
        public string imei { get; set; }
        public string apn { get; set; }
        public string locked_provider { get; set; }
    }

    public class Sta2ghz
    {

        public string ssid { get; set; }
        public string encrypt { get; set; }
        public string disabled { get; set; }
    }

    public class Ethernet{
    
    public string ipaddr { get; set; }

    }

    /// <summary>
    /// A reduced counterpart to ConnectInformation that holds only internet_status and the odu
    /// model and firmware, under oduboard's bi_ prefixed names rather than ConnectBuild's.
    /// </summary>
    public class OutdatedConnectInfo
    {
        public string internet_status { get; set; }

        public oduboard odu { get; set; }
    }

    public class oduboard
    {
        public string bi_firmware { get; set; }
        public string bi_model { get; set; }
    }
  

}
