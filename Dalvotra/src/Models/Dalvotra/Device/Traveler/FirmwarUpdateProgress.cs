/*
 * Progress callback carrying an integer percent with FirmwareImageState and OTAState values.
 */
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    public delegate void FirmwareUpdateProgresss(int percentComplete, FirmwareImageState imageState, OTAState oTAState);
}
