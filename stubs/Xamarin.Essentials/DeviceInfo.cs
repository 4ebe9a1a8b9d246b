// Stand-in for the Xamarin.Essentials package (the served build throws off-device): only the members Dalvotra calls.
using System.IO;

namespace Xamarin.Essentials
{
    // The machine's own model and maker where the firmware tells them (Linux DMI), else null (unknown).
    public static class DeviceInfo
    {
        public static string Model => ReadDmi("product_name");
        public static string Manufacturer => ReadDmi("sys_vendor");

        static string ReadDmi(string name)
        {
            try
            {
                var value = File.ReadAllText("/sys/devices/virtual/dmi/id/" + name).Trim();
                return value.Length > 0 ? value : null;
            }
            catch (IOException) { return null; }
            catch (System.UnauthorizedAccessException) { return null; }
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        // In physical pixels.
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    // The stand-in phone's screen: 1080 x 1920 pixels at density 3 (360 x 640 device-independent units).
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
    }
}
