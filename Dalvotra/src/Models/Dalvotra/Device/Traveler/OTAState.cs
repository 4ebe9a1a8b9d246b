namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    /// <summary>
    /// The numbers are explicit, so each state keeps its value if members are moved.
    /// </summary>
    public enum OTAState
    {
        // This is the default state.
        UNKOWN = 0,
        // OTA is still waiting to be able to start operations
        NOT_READY = 1,
        // OTA is ready and able to start updating
        READY = 2,
        // OTA is currently updating
        ACTIVE = 3,
        // OTA is shutting down and is about to reboot
        SHUTTING_DOWN = 4,
    }
}
