namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    /// <summary>
    /// The security byte of a Wi-Fi scan record as the IDU reports it (WiFiScanRecord.security).
    /// The numbers are the ones SecurityType sends back to the IDU; UNKNOWN1 (4) is WPA2 mixed
    /// mode, which the setup page shows as "WPA2 Mixed". Any other value is shown as unknown.
    /// </summary>
    public enum WiFiSecurity
    {
        WIFISECURITY_OPEN = 0,
        WIFISECURITY_WEP = 1,
        WIFISECURITY_WPA = 2,
        WIFISECURITY_WPA2_AES = 3,
        WIFISECURITY_UNKNOWN1 = 4
    }
}
