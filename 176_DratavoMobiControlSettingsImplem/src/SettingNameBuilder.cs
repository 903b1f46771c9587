using System;
using Dratavo.MobiControl.Settings.Implementation.Providers.Ado.DataProviders;

namespace Dratavo.MobiControl.Settings.Implementation
{
    /// <summary>
    /// Creates a full name of the setting that will be stored in a settings providers.
    /// </summary>
    internal class SettingNameBuilder
    {
        /// <summary>
        /// Gets a built setting name <para/>
        /// Total length of the built name must not exceed 80 characters.
        /// </summary>
        internal static string GetName(string feature, string setting)
        {
            if (string.IsNullOrWhiteSpace(setting))
            {
                throw new ArgumentException("Cannot be null, empty or whitespace string.", nameof(setting));
            }

            // Both parts are trimmed; an empty feature drops the dot, so (" ", "A") gives "A" and
            // ("F", " A ") gives "F.A".
            var name = string.IsNullOrWhiteSpace(feature)
                ? setting.Trim()
                : $"{feature.Trim()}.{setting.Trim()}";

            // The 80 limit matches the name column width in the data provider, so checking here
            // fails before any database call.
            if (name.Length > SettingsDataProvider.NameMaxLength)
            {
                throw new ArgumentException("Total length of feature and setting parameters must be less that 80 characters.");
            }

            return name;
        }
    }
}
