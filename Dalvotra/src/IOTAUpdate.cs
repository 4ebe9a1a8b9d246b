/*
 * Contract with two-step lookups: an update or manual ID by model name, then a URL for that ID,
 * plus policy URLs.
 */
namespace Dalvotra
{
    public interface IOTAUpdate
    {
        OTAUpdate GetOTAUpdateID(string modelName);
        OTAURL GetOTADownloadURL(string otaID);
        OTAUpdate GetManualID(string modelName);
        OTAURL GetManualURL(string manualID);
        PolicyURL GetPolicyURL(string specificPolicy, string deliveryType);
    }
}
