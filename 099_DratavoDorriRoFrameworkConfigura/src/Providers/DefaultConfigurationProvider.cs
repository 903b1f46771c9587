using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Properties;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;

namespace Dratavo.DorriRo.Framework.Configuration.Providers
{
    /// <summary>
    /// Reads and writes the [ConfigurationSetting] properties of a configuration type through the
    /// settings data provider. A setting is looked up at the most specific scope that applies to it
    /// (user, then group, then global) and written to that scope.
    /// </summary>
    public class DefaultConfigurationProvider : IConfigurationProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultConfigurationProvider));

        public DefaultConfigurationProvider(ISettingsDataProvider settingsDataProvider)
            : this(settingsDataProvider, null)
        {
        }

        public DefaultConfigurationProvider(ISettingsDataProvider settingsDataProvider, IEncryptionKey encryptionKey)
            : this(settingsDataProvider, encryptionKey, null, null)
        {
        }

        public DefaultConfigurationProvider(ISettingsDataProvider settingsDataProvider, IEncryptionKey encryptionKey, int? groupId, Guid? userInfoPublicId)
            : this(settingsDataProvider, encryptionKey, groupId, userInfoPublicId, null)
        {
        }

        public DefaultConfigurationProvider(ISettingsDataProvider settingsDataProvider, IEncryptionKey encryptionKey, int? groupId, Guid? userInfoPublicId, bool? isAssumeRole)
        {
            SettingsDataProvider = settingsDataProvider;
            EncryptionKey = encryptionKey;
            GroupId = groupId;
            UserInfoPublicId = userInfoPublicId;
            IsAssumeRole = isAssumeRole ?? false;
        }

        public int? GroupId
        {
            get;
        }

        public Guid? UserInfoPublicId
        {
            get;
        }

        /// <summary>
        /// An assumed role acts for no real user: user-specific settings are neither read for nor
        /// written by it.
        /// </summary>
        private bool IsAssumeRole
        {
            get;
        }

        private ISettingsDataProvider SettingsDataProvider
        {
            get;
        }

        private IEncryptionKey EncryptionKey
        {
            get;
        }

        private bool HasUser => UserInfoPublicId.HasValue && !IsAssumeRole;

        public T ReadConfiguration<T>() where T : new()
        {
            return ReadConfiguration<T>(false);
        }

        public virtual T ReadConfiguration<T>(bool skipGroupSpecific) where T : new()
        {
            Log.TraceBegin();

            var configuration = new T();
            var settings = SettingsDataProvider.GetAll(GroupId);

            foreach (var (propertyInfo, setting) in GetSettingProperties(typeof(T)))
            {
                if (skipGroupSpecific && setting.IsGroupSetting)
                {
                    continue;
                }

                var data = GetScopes(setting)
                    .Select(scope => settings.FirstOrDefault(s => string.Equals(s.Name, setting.SettingName, StringComparison.OrdinalIgnoreCase) && s.GroupId == scope.GroupId && s.UserId == scope.UserId))
                    .FirstOrDefault(s => s?.Data != null)?.Data;

                if (data != null)
                {
                    propertyInfo.SetValue(configuration, ConvertFromStorage(propertyInfo.PropertyType, setting, data));
                }
                else if (propertyInfo.GetCustomAttribute<DefaultValueAttribute>() is DefaultValueAttribute defaultValue)
                {
                    propertyInfo.SetValue(configuration, defaultValue.Value);
                }
                else if (setting.Required)
                {
                    throw new MissingConfigurationSettingException(string.Format(CultureInfo.InvariantCulture, "Required setting {0} of {1} is missing", setting.SettingName, typeof(T).Name), setting.SettingName);
                }
            }

            Log.TraceEnd();
            return configuration;
        }

        public virtual T UpdateConfiguration<T>(T configuration) where T : new()
        {
            return UpdateConfiguration(configuration, false);
        }

        public virtual T UpdateConfiguration<T>(T configuration, bool ignoreGroupSettingsWhenNoGroupId) where T : new()
        {
            WriteSettings(configuration, ignoreGroupSettingsWhenNoGroupId);
            return configuration;
        }

        public Collection<EmailData> UpdateEmail<T>(T configuration) where T : new()
        {
            var written = WriteSettings(configuration, false);
            return new Collection<EmailData>(written.Select(s => new EmailData { Name = s.Name, Data = s.Data }).ToList());
        }

        public virtual void DeleteConfiguration(Type configurationType)
        {
            var settingNames = GetSettingProperties(configurationType).Select(p => p.Setting.SettingName).ToList();

            if (GroupId.HasValue)
            {
                SettingsDataProvider.Delete(GroupId.Value, string.Join(",", settingNames));
            }
            else
            {
                SettingsDataProvider.Delete(settingNames);
            }
        }

        private ICollection<SettingsData> WriteSettings<T>(T configuration, bool ignoreGroupSettingsWhenNoGroupId)
        {
            Log.TraceBegin();

            var entities = new List<SettingsData>();

            foreach (var (propertyInfo, setting) in GetSettingProperties(typeof(T)))
            {
                if ((setting.IsGroupSetting && ignoreGroupSettingsWhenNoGroupId && !GroupId.HasValue) || (IsUserSetting(setting) && IsAssumeRole))
                {
                    continue;
                }

                var scope = GetScopes(setting).First();
                entities.Add(new SettingsData
                {
                    GroupId = scope.GroupId,
                    UserId = scope.UserId,
                    Name = setting.SettingName,
                    Data = ConvertToStorage(propertyInfo.PropertyType, setting, propertyInfo.GetValue(configuration))
                });
            }

            SettingsDataProvider.Update(entities);

            Log.TraceEnd();
            return entities;
        }

        /// <summary>
        /// The scopes a setting is looked up in, most specific first; the first one is where it is
        /// written.
        /// </summary>
        private IEnumerable<(int? GroupId, Guid? UserId)> GetScopes(ConfigurationSettingAttribute setting)
        {
            if (IsUserSetting(setting) && HasUser)
            {
                yield return (null, UserInfoPublicId);
            }

            if ((setting.IsGroupSetting || setting.UserAccessSetting == UserAccessTypes.UserSpecificGroupOverride) && GroupId.HasValue)
            {
                yield return (GroupId, null);
            }

            yield return (null, null);
        }

        private static bool IsUserSetting(ConfigurationSettingAttribute setting)
        {
            return setting.UserAccessSetting == UserAccessTypes.UserSpecific || setting.UserAccessSetting == UserAccessTypes.UserSpecificGroupOverride;
        }

        private static IEnumerable<(PropertyInfo Property, ConfigurationSettingAttribute Setting)> GetSettingProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                .Where(p => p.CanRead && p.CanWrite)
                .Select(p => (Property: p, Setting: p.GetCustomAttribute<ConfigurationSettingAttribute>()))
                .Where(p => p.Setting != null);
        }

        private object ConvertFromStorage(Type propertyType, ConfigurationSettingAttribute setting, string data)
        {
            if (setting.EncryptToStorage)
            {
                if (!EncryptionKey.TryDecrypt(data, out var plainText))
                {
                    throw new InvalidConfigurationSettingException(string.Format(CultureInfo.CurrentCulture, Resources.Error_Decrypt_Failed, setting.SettingName), setting.SettingName, data);
                }

                data = plainText;
            }

            try
            {
                var converter = TypeDescriptor.GetConverter(propertyType);
                return converter.CanConvertFrom(typeof(string))
                    ? converter.ConvertFromInvariantString(data)
                    : JsonConvert.DeserializeObject(data, propertyType);
            }
            catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex is ArgumentException || ex is JsonException)
            {
                throw new InvalidConfigurationSettingException(ex.Message, setting.SettingName, data, ex);
            }
        }

        private string ConvertToStorage(Type propertyType, ConfigurationSettingAttribute setting, object value)
        {
            if (value == null)
            {
                return null;
            }

            var converter = TypeDescriptor.GetConverter(propertyType);
            var data = converter.CanConvertFrom(typeof(string))
                ? converter.ConvertToInvariantString(value)
                : JsonConvert.SerializeObject(value);

            return setting.EncryptToStorage ? EncryptionKey.Encrypt(data) : data;
        }
    }
}
