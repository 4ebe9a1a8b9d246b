/*
 * Holds three enums for demodulator choices. Their numeric values follow the option order of
 * DemodSettingsView's tuner, QAM-mode and constellation pickers.
 */
namespace Dalvotra.CustomViews.SettingsConfigViews
{
    public class DemodConfiguration
    {
        #region constructors

        public DemodConfiguration() {}

        #endregion

        #region enums

        public enum ConstellationOption
        {
            SixtyFour = 0,
            OneTwentyEight = 1,
            TowFiftySix = 2
        }

        public enum QAMOption
        {
            A_C = 0,
            B = 1
        }

        public enum TunerOption
        {
            Antenna = 0,
            Cable = 1
        }

        #endregion
    }
}
