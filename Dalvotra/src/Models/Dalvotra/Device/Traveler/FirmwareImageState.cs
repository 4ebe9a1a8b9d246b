namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    /// <summary>
    /// Zero is UNKNOWN, so an unset image state reads as unknown.
    /// </summary>
    public enum FirmwareImageState
    {
        // Image state unknown
        UNKNOWN = 0,
        // The image state is testing.
        TESTING = 1,
        // Accepted
        ACCEPTED = 2,
        // Rejected
        REJECTED = 3,
        // Aborted
        ABORTED = 4
    }
}
