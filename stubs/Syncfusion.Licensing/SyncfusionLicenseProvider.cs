// Stand-in for the Syncfusion.Licensing package (not served): only the members Dalvotra calls.
namespace Syncfusion.Licensing
{
    // Records the key it is given; nothing reads it and nothing depends on it.
    public static class SyncfusionLicenseProvider
    {
        static string RegisteredKey { get; set; }

        public static void RegisterLicense(string licenseKey)
        {
            RegisteredKey = licenseKey;
        }
    }
}
