/*
 * Holds user preferences as one shared object, created on first request with fixed defaults. Every
 * caller of GetInstance gets, and mutates, the same groups of settings.
 */
using Dalvotra.Models.Dalvotra.Device.SLMPro;

namespace Dalvotra.Models.User
{
    public class UserSettings
    {

        //singleton so avoid nulls
        public ChannelSettings channelSettings;
        public UnitSettings unitSettings;
        public PreampFilterSettings preampFilterSettings;
        public EnergySettings energySettings;
        public LocationSettings locationSettings;

        /// <summary>
        /// Public and static: setting it to null makes the next GetInstance build fresh defaults,
        /// and assigning another object replaces what every later caller receives.
        /// </summary>
        public static UserSettings instance;

        public static UserSettings GetInstance()
        {
            // Defaults are: continuous scan on, offline and full scan off; milliwatt and
            // RF-channel units; amp PASS_THROUGH (0xFF) and NO_FILTER (255) with filters on;
            // external voltage OFF (221) and sleep FIFTEEN_MINUTES; GPS on with no manual
            // location. These enum values are the bytes SLMPro's setters send when given them.
            if (instance == null)
            {
                //setup new user settings
                instance = new UserSettings
                {

                    channelSettings = new ChannelSettings
                    {
                        OfflineMode = false,
                        FullScan = false,
                        ContinuousScan = true,

                    },

                    unitSettings = new UnitSettings
                    {
                        powerUnits = PowerUnits.MILLIWATTS,
                        tuningUnits = TuningUnits.RFChannel,
                    },

                    preampFilterSettings = new PreampFilterSettings
                    {
                        UseFilters = true,
                        ampOption = SLMPro.AmpOption.PASS_THROUGH,
                        auxFilter = SLMPro.AuxFilter.NO_FILTER

                    },

                    energySettings = new EnergySettings
                    {
                        voltageOption = SLMPro.VoltageOption.OFF,
                        AutoConnectDevice = true,
                        PowerLevelIndicator = true,
                        RepBattWarning = true,
                        sleepOption = SLMPro.SleepOption.FIFTEEN_MINUTES,

                    },

                    locationSettings = new LocationSettings
                    {
                       ManualLocation = null,
                       UseGPS = true
                    }
                };

                return instance;

            }
 
            return instance;

        }

    }
}
