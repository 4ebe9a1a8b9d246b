/*
 * Holds the GATT service and characteristic identifiers used to talk to the spectrum-analyzer
 * device over Bluetooth LE. Fixed identifiers are string constants. Those for the standard Device
 * Information service are properties that pick a form by runtime platform. All letters are
 * uppercase because SLMPro uppercases incoming identifiers before comparing them with these
 * strings.
 */
namespace Dalvotra.Models.Dalvotra.Constants
{
    /// <summary>
    /// Only constants and static properties; an instance carries no data.
    /// </summary>
    internal struct DalvotraUUIDs
    {
        //OTA Service
        public const string DALVOTRA_OTA_SERVICE = "00060000-F8CE-11E4-ABF4-0002A5D5C51B";
        public const string DALVOTRA_BOOTLOADER_CHARACTERISTIC = "00060001-F8CE-11E4-ABF4-0002A5D5C51B";


        //Spectrum Analyzer Service
        public const string DALVOTRA_SPECTRUMANALYZER_SERVICE = "00007AF0-0000-1000-8000-00805F9B34FB";
        public const string DALVOTRA_SCAN_CONFIGURATION_CHAR = "0000F5B7-0000-1000-8000-00805F9B34FB";
        public const string DALVOTRA_SCAN_DATA_CHAR = "0000BC7B-0000-1000-8000-00805F9B34FB";
        public const string DALVOTRA_LOGGING_DATA_CHAR = "F26FFCD9-501A-4564-B4BB-32892DF2E639";

        //Communicator Service
        public const string DALVOTRA_CONFIGURATION_SERVICE = "539E1F0A-06A6-427A-9168-65ABCE80385B";
        public const string DALVOTRA_CONFIGURATION_CHAR = "0000F5B7-0000-1000-8000-00805F9B34FB"; //same as spectrum analyzer config char



        /// <summary>
        /// On iOS these return the 16-bit short form of the Bluetooth SIG assigned number: 180A for
        /// Device Information, and 2A24 to 2A29 for its strings. On other platforms they return the
        /// same number expanded onto the Bluetooth base identifier, for example
        /// 0000180A-0000-1000-8000-00805F9B34FB. Being properties, they are evaluated at each use
        /// rather than compiled in as constants.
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
