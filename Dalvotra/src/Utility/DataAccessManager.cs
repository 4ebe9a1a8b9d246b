using Newtonsoft.Json;
using Xamarin.Forms;

namespace Dalvotra.IPDataClasses
{
    /// <summary>
    /// Reads the web server record kept in the app's properties under "DalvotraWebServer" (JSON);
    /// null when none is stored.
    /// </summary>
    public static class DataAccessManager
    {
        public static DalvotraWebServer GetDalvotraWebServerData()
        {
            if (!Application.Current.Properties.TryGetValue("DalvotraWebServer", out object stored))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<DalvotraWebServer>((string)stored);
        }
    }
}
