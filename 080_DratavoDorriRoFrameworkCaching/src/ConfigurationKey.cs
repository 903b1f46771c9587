/*
 * Identifies a cached configuration by group, user and type, and compares keys on a precomputed
 * upper-case string built from all three. BuildKey inspects the type's
 * ConfigurationSettingAttribute properties once and keeps the findings in TypeDetails. It then
 * drops the group or user part when the type has no such settings, so one entry serves every group
 * or user the type does not depend on. ConfigurationCacheProvider reads the same TypeDetails to
 * find types with global settings.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.Caching
{
    public struct ConfigurationKey
    {
        /// <summary>
        /// Filled on demand by BuildKey. A key made directly with the constructor adds no entry.
        /// </summary>
        internal static readonly ConcurrentDictionary<Type, ConfigurationTypeDetails> TypeDetails = new ConcurrentDictionary<Type, ConfigurationTypeDetails>();

        public int? GroupId
        {
            get;
        }

        public Guid? UserInfoPublicId
        {
            get;
        }

        public Type ConfigurationType
        {
            get;
        }

        private string Key
        {
            get;
        }

        public ConfigurationKey(int? groupId, Guid? userInfoPublicId, Type type)
        {
            GroupId = groupId;
            UserInfoPublicId = userInfoPublicId;
            ConfigurationType = type ?? throw new ArgumentNullException(nameof(type));
            // Example: group 5, no user and a type whose FullName is App.MailSettings give
            // "5::APP.MAILSETTINGS". A null part formats as empty text.
            Key = string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", GroupId, UserInfoPublicId, ConfigurationType.FullName).ToUpperInvariant();
        }

        public override int GetHashCode()
        {
            // Key is already upper-case, so this ordinal hash stays consistent with the
            // case-insensitive equality below.
            return Key.GetHashCode();
        }

        public override string ToString()
        {
            return Key;
        }

        public override bool Equals(object obj)
        {
            var areEqual = false;
            if (obj is ConfigurationKey)
            {
                var otherKey = (ConfigurationKey)obj;
                areEqual = Key == null && otherKey.Key == null || Key != null && Key.Equals(otherKey.Key, StringComparison.OrdinalIgnoreCase);
            }

            return areEqual;
        }

        public static bool operator ==(ConfigurationKey a, ConfigurationKey b)
        {
            return a.Key.Equals(b.Key, StringComparison.OrdinalIgnoreCase);
        }

        public static bool operator !=(ConfigurationKey a, ConfigurationKey b)
        {
            return !(a == b);
        }

        public static ConfigurationKey BuildKey(int? groupId, Guid? userInfoPublicId, Type type)
        {
            // Example: for a type with group settings but no user-specific ones, a request for
            // group 5 and any user gives "5::" plus the type name. That key is shared by every
            // user of group 5.
            var typeDetail = TypeDetails.GetOrAdd(type, configType => CacheTypeDetails(configType));

            if (!typeDetail.HasGroupSettings)
            {
                groupId = null;
            }

            if (!typeDetail.HasUserSettings)
            {
                userInfoPublicId = null;
            }

            return new ConfigurationKey(groupId, userInfoPublicId, type);
        }

        /// <summary>
        /// One property can set several flags. A type without the attribute on any property gets
        /// all three flags false.
        /// </summary>
        private static ConfigurationTypeDetails CacheTypeDetails(Type type)
        {
            var configurationTypeDetails = new ConfigurationTypeDetails();

            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);

            foreach (var propertyInfo in properties)
            {
                foreach (ConfigurationSettingAttribute configurationSetting in propertyInfo.GetCustomAttributes(typeof(ConfigurationSettingAttribute), true))
                {
                    if (configurationSetting.IsGroupSetting)
                    {
                        configurationTypeDetails.HasGroupSettings = true;
                    }

                    if (configurationSetting.UserAccessSetting == UserAccessTypes.UserSpecific || configurationSetting.UserAccessSetting == UserAccessTypes.UserSpecificGroupOverride)
                    {
                        configurationTypeDetails.HasUserSettings = true;
                    }

                    // Global means neither a group setting nor user-accessible.
                    // ConfigurationCacheProvider.AddItem uses this flag to decide whether to copy
                    // values across cached instances.
                    if (!configurationSetting.IsGroupSetting && configurationSetting.UserAccessSetting == UserAccessTypes.None)
                    {
                        configurationTypeDetails.HasGlobalSettings = true;
                    }
                }
            }
            return configurationTypeDetails;
        }

        internal class ConfigurationTypeDetails
        {
            public bool HasGlobalSettings
            {
                get;
                set;
            }

            public bool HasGroupSettings
            {
                get;
                set;
            }

            public bool HasUserSettings
            {
                get;
                set;
            }
        }
    }
}
