/*
 * Implements ISettingsProvider on top of SettingsDataProvider. Every single-setting call first
 * checks that the name is not blank and is at most NameMaxLength characters, then forwards to the
 * data provider. A save is sent as a one-entry batch to the bulk procedure, which updates an
 * existing row or creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.MobiControl.Settings.Implementation.Providers.Ado.DataProviders;

namespace Dratavo.MobiControl.Settings.Implementation.Providers.Ado
{
    /// <summary>
    /// A settings provider based on the provided <see cref="SettingsDataProvider"/>.
    /// </summary>
    internal class SettingsProvider : ISettingsProvider
    {
        private readonly SettingsDataProvider _settingsDataProvider;

        /// <param name="settingsDataProvider">The settings data provider.</param>
        /// <exception cref="ArgumentNullException"/>
        public SettingsProvider(SettingsDataProvider settingsDataProvider)
        {
            _settingsDataProvider = settingsDataProvider ?? throw new ArgumentNullException(nameof(settingsDataProvider));
        }

        /// <inheritdoc />
        public Dictionary<string, string> GetAllSettings()
        {
            var settingsData = _settingsDataProvider.GetAll();
            // ToDictionary throws if two rows share a name; rows whose Data is null are kept as
            // null values in the dictionary.
            return settingsData?.ToDictionary(e => e.Name, e => e.Data);
        }

        /// <inheritdoc />
        public string GetSetting(string name)
        {
            ValidateName(name);
            // A name with no stored row yields null here rather than an exception.
            return _settingsDataProvider.GetByName(name)?.Data;
        }

        /// <inheritdoc />
        public void SaveSetting(string name, string data)
        {
            ValidateName(name);
            // A one-element array reuses the bulk update-or-insert path for a single setting.
            _settingsDataProvider.Update(new[] { new SettingsData { Name = name, Data = data } });
        }

        /// <inheritdoc />
        public void DeleteSetting(string name)
        {
            ValidateName(name);
            _settingsDataProvider.Delete(name);
        }

        private static void ValidateName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Cannot be null, empty or whitespace string", nameof(name));
            }

            // For example, an 80-character name passes and an 81-character name is rejected before
            // any database call.
            if (name.Length > SettingsDataProvider.NameMaxLength)
            {
                throw new ArgumentException("Cannot be longer that 80 characters", nameof(name));
            }
        }
    }
}
