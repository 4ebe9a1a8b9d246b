using System.Collections.Generic;
using Xamarin.Forms;
namespace Dalvotra.CustomViews.ViewCells
{
    /// <summary>
    /// Binding source for SettingsViewCell. SettingName and Setting are the binding paths used
    /// there.
    /// </summary>
    public class SettingData
    {
        /// <summary>
        /// Gets or sets the name of the setting.
        /// </summary>
        /// <value>The name of the setting.</value>
        public string SettingName { get; set; }

        /// <summary>
        /// Gets or sets the setting.
        /// </summary>
        /// <value>The setting.</value>
        public string Setting { get; set; }
    }


    // A group of settings (only one for settings page...)
    public class SettingGroup : List<SettingData>
    {
        // The title of the setting group.
        public string HeaderTitle { get; set; }

        // A list of setting data. 
        public List<SettingData> Settings => this;
    }



}
