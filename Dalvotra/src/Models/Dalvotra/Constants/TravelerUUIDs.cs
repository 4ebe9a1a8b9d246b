/*
 * Supplies identifier strings only: there are no fields or instance state, and nothing here sends
 * or parses data. The custom identifiers share one 128-bit base and differ in two places, so a
 * maintainer can check from the digits that a characteristic belongs to the intended service. The
 * information-service identifiers repeat the platform switch in DalvotraUUIDs, so both structs
 * resolve to the same strings on the same platform.
 */
namespace Dalvotra.Models.Dalvotra.Constants
{
    /// <summary>
    /// Same OTA and information identifiers as DalvotraUUIDs, plus the Wi-Fi provisioning and
    /// indoor, outdoor and OTA unit services for another device family.
    /// </summary>
    struct TravelerUUIDs
    {
        //OTA Service
        public const string DALVOTRA_OTA_SERVICE = "00060000-F8CE-11E4-ABF4-0002A5D5C51B";
        public const string DALVOTRA_BOOTLOADER_CHARACTERISTIC = "00060001-F8CE-11E4-ABF4-0002A5D5C51B";

        /// <summary>
        /// In this group the last four hex digits select the service: 0004 here, then 0007, 0008
        /// and 0009 below. The two digits right after 4B3F are 00 for the service itself and 01 to
        /// 05 for its characteristics. A new characteristic should follow the same numbering inside
        /// its service's suffix.
        /// </summary>
        public const string WIFI_BLE_PROV_SERVICE ="6FAB02B8-092F-5491-B68E-4B3F00000004";
        public const string WIFI_SCAN_RESULT_CHAR = "6FAB02B8-092F-5491-B68E-4B3F01000004";
        public const string WIFI_BLE_SSID_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F02000004";
        public const string WIFI_BLE_PSWD_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F03000004";
        public const string WIFI_BLE_PROV_STATUS_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F04000004";
        public const string WIFI_SCAN_CONTROL_CHAR = "6FAB02B8-092F-5491-B68E-4B3F05000004";

        /// <summary>
        /// The two following groups are laid out alike, with info, status, lifecycle and request
        /// characteristics at indices 01 to 04. They differ only in the service suffix, 0007 here
        /// and 0008 in the next group.
        /// </summary>
        public const string UUID_TRAV_IDU_SEVICE = "6FAB02B8-092F-5491-B68E-4B3F00000007";
        public const string UUID_TRAV_IDU_INFO_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F01000007";
        public const string UUID_TRAV_IDU_STATUS_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F02000007";
        public const string UUID_TRAV_IDU_LIFECYCLE_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F03000007";
        public const string UUID_TRAV_IDU_REQUEST_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F04000007";

        public const string UUID_TRAV_ODU_SEVICE = "6FAB02B8-092F-5491-B68E-4B3F00000008";
        public const string UUID_TRAV_ODU_INFO_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F01000008";
        public const string UUID_TRAV_ODU_STATUS_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F02000008";
        public const string UUID_TRAV_ODU_LIFECYCLE_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F03000008";
        public const string UUID_TRAV_ODU_REQUEST_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F04000008";

        /// <summary>
        /// This OTA group is separate from DALVOTRA_OTA_SERVICE above. Its four characteristics use
        /// indices 01 to 04 under suffix 0009, with request at 02 and status at 03, an order that
        /// differs from the two groups above.
        /// </summary>
        public const string UUID_TRAV_OTA_SEVICE = "6FAB02B8-092F-5491-B68E-4B3F00000009";
        public const string UUID_TRAV_OTA_INFORMATION_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F01000009";
        public const string UUID_TRAV_OTA_REQUEST_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F02000009";
        public const string UUID_TRAV_OTA_STATUS_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F03000009";
        public const string UUID_TRAV_OTA_JOB_NAME_CHARACTERISTIC = "6FAB02B8-092F-5491-B68E-4B3F04000009";

        /// <summary>
        /// These resolve to the same strings as the properties of the same names in DalvotraUUIDs,
        /// so values read through either struct compare equal.
        /// </summary>
        public static string DALVOTRA_INFORMATION_SERVICE
        {
            get => (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? "180A" : "0000180A-0000-1000-8000-00805F9B34FB";
        }
        public static string DALVOTRA_MANUFACTURER_NAME_CHAR_UUID
        {
            get => (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? "2A29" : "00002A29-0000-1000-8000-00805F9B34FB";
        }

        public static string DALVOTRA_MODEL_NUMBER_CHAR_UUID
        {
            get => (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? "2A24" : "00002A24-0000-1000-8000-00805F9B34FB";
        }
        public static string DALVOTRA_SERIAL_NUMBER_CHAR
        {
            get => (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? "2A25" : "00002A25-0000-1000-8000-00805F9B34FB";
        }
        public static string DALVOTRA_HARDWARE_REVISION_CHAR_UUID
        {
            get => (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? "2A27" : "00002A27-0000-1000-8000-00805F9B34FB";
        }
        public static string DALVOTRA_SOFTWARE_REVISION_CHAR_UUID
        {
            get => (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? "2A28" : "00002A28-0000-1000-8000-00805F9B34FB";
        }
        public static string DALVOTRA_FIRMWARE_REVISION_CHAR_UUID
        {
            get => (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) ? "2A26" : "00002A26-0000-1000-8000-00805F9B34FB";
        }



    }
}
