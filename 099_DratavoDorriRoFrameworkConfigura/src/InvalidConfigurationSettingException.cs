/*
 * Exception for a configuration setting whose value is invalid. It can carry the setting's name
 * and raw value for whoever handles it. It is marked serializable and excluded from code coverage.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.Configuration
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class InvalidConfigurationSettingException : Exception
    {
        public InvalidConfigurationSettingException ()
        {
        }

        public InvalidConfigurationSettingException (string message) : base(message)
        {
        }

        /// <summary>
        /// Only this constructor and the four-argument one set SettingName and SettingValue; the
        /// other constructors leave both null.
        /// </summary>
        public InvalidConfigurationSettingException (string message, string settingName, string settingValue) : base(message)
        {
            this.SettingName = settingName;
            this.SettingValue = settingValue;
        }

        public InvalidConfigurationSettingException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public InvalidConfigurationSettingException (string message, string settingName, string settingValue, Exception innerException) : base(message, innerException)
        {
            this.SettingName = settingName;
            this.SettingValue = settingValue;
        }

        public string SettingName { get; }
        public string SettingValue { get; }
    }
}
