/*
 * Attribute that ties a public property to a named configuration setting and to its storage and
 * access flags.
 */
using System;

namespace Dratavo.DorriRo.Framework.Configuration
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConfigurationSettingAttribute : Attribute
    {
        public ConfigurationSettingAttribute(string settingName)
        {
            SettingName = settingName;
        }

        public string SettingName { get; private set; }

        public bool Required { get; set; }

        /// <summary>
        /// Only properties with this set are reported by ConfigurationSettingAttributeHelper as
        /// encrypted settings.
        /// </summary>
        public bool EncryptToStorage { get; set; }

        public UserAccessTypes UserAccessSetting { get; set; }

        public bool IsGroupSetting { get; set; }
    }
}
