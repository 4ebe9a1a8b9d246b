/*
 * Contract for server calls. It fetches server, TV and QR details and logs out from a URL. It also
 * posts install or error data with a serial number, which is optional for error data.
 */
namespace Dalvotra {
    public interface IGetDalvotraServerInformation {
        
        DalvotraWebServer GetDalvotraServerInformation(string url);
        string LogoutServer(string url);
        string SendInstallData(string data, string serialnumber);
        string SendErrorData(string data, string serialNumber = "app.example");
        TitanTVData GetTitanTVData(string url);
        QRDetailsV2 GetQRDetails(string identifier);
    }
}
