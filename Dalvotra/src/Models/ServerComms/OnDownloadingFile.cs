/*
 * Server download callbacks that carry a string File, a Xamarin.Forms ImageSource, or an OTAUpdate
 * record.
 */
using Xamarin.Forms;

using Dalvotra.Models.Dalvotra.Device.Traveler;

namespace Dalvotra.Models.ServerComms
{
    public delegate void FileDownloaded(string File);
    public delegate void ImageDownloaded(ImageSource downloadedImageSource);
    public delegate void RecievedOTAUpdateInfo(OTAUpdate otaUpdate);
}
