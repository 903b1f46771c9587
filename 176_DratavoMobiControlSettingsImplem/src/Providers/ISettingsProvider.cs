using System.Collections.Generic;

namespace Dratavo.MobiControl.Settings.Implementation.Providers
{
    /// <summary>
    /// The Settings provider's interface.
    /// </summary>
    internal interface ISettingsProvider
    {
        /// <summary>
        /// Gets all settings.
        /// </summary>
        Dictionary<string, string> GetAllSettings();
        
        /// <summary>
        /// Gets a setting by given full setting name.
        /// </summary>
        string GetSetting(string name);

        /// <summary>
        /// Saves the setting.
        /// </summary>
        void SaveSetting(string name, string data);

        /// <summary>
        /// Deletes the setting.
        /// </summary>
        void DeleteSetting(string name);
    }
}
