namespace Dalvotra.Views
{
    /// <summary>
    /// Picture choice for WarningPopup's image argument: 0 shows the warning image, any other
    /// value the stop image.
    /// </summary>
    public static class WarningType
    {
        /// <summary>
        /// The unit is below the safe angle: warning image.
        /// </summary>
        public const int SafeAngle = 0;

        /// <summary>
        /// A command was aborted, rejected, idle, timed out or failed: stop image.
        /// </summary>
        public const int Error = 1;
    }
}
