namespace Dalvotra.ViewModels.Trav
{
    /// <summary>
    /// True when an IDU firmware update is available and false otherwise.
    /// </summary>
    public delegate void SendIDUUpdate(bool updateAvailable);
}
