namespace Dalvotra
{
    /// <summary>
    /// Names of menu entries; a page passes one, as text (ToString), to say which entry it
    /// belongs to.
    /// </summary>
    public enum MenuItems
    {
        SLMPro
    }
}
