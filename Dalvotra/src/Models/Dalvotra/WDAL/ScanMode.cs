namespace Dalvotra.Models.Dalvotra.WDAL
{
    /// <summary>
    /// The default value is zero, which is UserInitiated, matching the stated default mode.
    /// </summary>
    public enum ScanMode
    {
        // This Setting is for when the app should search for all dalvotra products.
        // It is the default mode that the app will be in.
        UserInitiated = 0, 
        // The Targetted setting is for when the app is going to connect to a single product
        // found using userinitiated setting. 
        Targetted = 1,
        // Inactive is for when the app should stop finding devices.
        Inactive = 2
    }
}
