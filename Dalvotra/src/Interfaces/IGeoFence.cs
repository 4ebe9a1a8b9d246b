/*
 * Contract for geofence create, list, read, update and delete calls; a single fence is addressed
 * by its string ID.
 */
namespace Dalvotra.Interfaces
{
    public interface IGeoFence
    {
        string CreateGeoFence(CreateGeofence geofenceDetails);
        GetGeoFence GetUserGeoFences();
        SpecificGeoFenceInformation GetGeoFence(string geofenceID);
        string DeleteGeofence(string geofenceID);
        string UpdateGeofence(CreateGeofence geofenceDetails, string geofenceID);
    }
}
