using Xamarin.Forms;

namespace Dalvotra.Utility
{
    /// <summary>
    /// The app's brand colours. Each call returns a new Color value, the same hex the pages write
    /// out with Color.FromHex elsewhere.
    /// </summary>
    public static class DalvotraColors
    {
        /// <summary>
        /// The brand blue (#008BCE), used for titles, buttons, frames and spinners.
        /// </summary>
        public static Color DalvotraBlue()
        {
            return Color.FromHex("#008BCE");
        }

        /// <summary>
        /// The secondary text and separator grey (#6D6E71).
        /// </summary>
        public static Color DalvotraGray()
        {
            return Color.FromHex("#6D6E71");
        }

        /// <summary>
        /// The brand green (#8DC63F), used for good signal and the update button.
        /// </summary>
        public static Color DalvotraGreen()
        {
            return Color.FromHex("#8DC63F");
        }
    }
}
