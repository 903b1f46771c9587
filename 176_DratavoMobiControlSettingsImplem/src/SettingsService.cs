using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using Dratavo.MobiControl.Settings.Implementation.Providers;
using Dratavo.SensitiveDataProtection;

namespace Dratavo.MobiControl.Settings.Implementation
{
    internal class SettingsService : ISettingsManagementService, ISettingsService
    {
        internal const string SettingsServiceFeatureName = "SettingsService";
        internal const string CachingDurationInSecondsSettingName = "CachingDurationInSeconds";
        internal const int DefaultCachingDurationInSeconds = 300; // 5 minutes
        internal const int DefaultCachingDurationCachingTimeInSeconds = 24 * 60 * 60; // 24 hours
        /// <summary>
        /// Static, so all SettingsService instances in the process see the same cached entries,
        /// including the caching duration.
        /// </summary>
        private static readonly MemoryCache SettingsCache = new MemoryCache(SettingsServiceFeatureName);
        private readonly ISettingsProvider _settingsProvider;
        private readonly System.Text.Encoding _textEncoding = System.Text.Encoding.UTF8;
        
        /// <summary>
        /// Lazy, so the encryption and key services are resolved only when an encrypted setting is
        /// actually read or written.
        /// </summary>
        private readonly Lazy<ISensitiveDataEncryptionService> _dataEncryptionServiceLazy;
        private readonly Lazy<IDataKeyService> _dataKeyServiceLazy;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsService"/> class.
        /// </summary>
        /// <param name="settingsProvider">The settings provider.</param>
        /// <param name="dataEncryptionServiceLazy">The data encryption service.</param>
        /// <param name="dataKeyServiceLazy">The data key service.</param>
        public SettingsService(
            ISettingsProvider settingsProvider,
            Lazy<ISensitiveDataEncryptionService> dataEncryptionServiceLazy,
            Lazy<IDataKeyService> dataKeyServiceLazy)
        {
            _settingsProvider = settingsProvider;
            _dataEncryptionServiceLazy = dataEncryptionServiceLazy;
            _dataKeyServiceLazy = dataKeyServiceLazy;
        }

        /// <inheritdoc />
        public Dictionary<string, string> GetAllSettings(CachingOptions cachingOptions = CachingOptions.DoNotCache)
        {
            var settings = _settingsProvider.GetAllSettings();

            // DoNotCache returns the provider result without touching the cache at all.
            if (settings == null || cachingOptions == CachingOptions.DoNotCache)
            {
                return settings;
            }

            var cachingDuration = GetCachingDuration();
            // A stored duration of zero or less turns off caching for the bulk read.
            if (cachingDuration <= 0)
            {
                return settings;
            }

            // Null values are skipped because MemoryCache cannot hold null. Add keeps any existing
            // entry instead of replacing it, and these entries hold the raw stored strings, not
            // deserialized values.
            foreach (var setting in settings.Where(setting => setting.Value != null))
            {
                var cacheItemPolicy = new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(cachingDuration) };
                SettingsCache.Add(setting.Key, setting.Value, cacheItemPolicy);
            }
            return settings;
        }

        /// <inheritdoc />
        public T GetSetting<T>(string feature, string setting,
            CachingOptions cachingOptions = CachingOptions.DoNotCache,
            ObfuscationOption obfuscationOption = ObfuscationOption.DoNotObfuscate, T defaultValue = default)
        {
            // GetName trims both parts and joins them with a dot, for example (" Mail ", "Port")
            // becomes Mail.Port.
            var key = SettingNameBuilder.GetName(feature, setting);

            // This path neither reads nor writes the cache.
            if (cachingOptions == CachingOptions.DoNotCache)
            {
                var settingDocument = _settingsProvider.GetSetting(key);
                return settingDocument != null
                           ? SerializationHelper.GetDeserializeObject<T>(GetSettingDocument(obfuscationOption, settingDocument))
                           : defaultValue;
            }

            T settingValue;

            // Only Cache looks in the cache first; any other option that is not DoNotCache skips
            // this read but still overwrites the entry below, which forces a reload.
            if (cachingOptions == CachingOptions.Cache)
            {
                if (TryGetValueFromCache(key, out settingValue))
                {
                    return settingValue;
                }
            }

            var document = _settingsProvider.GetSetting(key);

            // A missing row yields defaultValue, so a non-null default is then cached as if it had
            // been stored.
            settingValue = document == null ? defaultValue : SerializationHelper.GetDeserializeObject<T>(GetSettingDocument(obfuscationOption, document));

            // Equals(x, null) works for an unconstrained T; null results are not cached, so a
            // missing setting with a null default is queried again on every call.
            if (!Equals(settingValue, null))
            {
                // Set replaces any existing entry, and the duration is read, possibly from its own
                // cache, on every write.
                var cacheItemPolicy = new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(GetCachingDuration()) };
                SettingsCache.Set(key, settingValue, cacheItemPolicy);
            }

            return settingValue;
        }

        /// <inheritdoc />
        public void SaveSetting<T>(string feature, string setting, T value, ObfuscationOption obfuscationOption = ObfuscationOption.DoNotObfuscate)
        {
            var settingName = SettingNameBuilder.GetName(feature, setting);
            var serializedValue = obfuscationOption == ObfuscationOption.Obfuscate
                ? SerializationHelper.GetSerializedValue(EncryptSetting(value))
                : SerializationHelper.GetSerializedValue(value);

            _settingsProvider.SaveSetting(settingName, serializedValue);

            // The entry is removed after the provider call, so the next cached read reloads the
            // new value; if the save throws, the cache is left as it was.
            SettingsCache.Remove(settingName);
        }

        /// <inheritdoc />
        public void DeleteSetting(string feature, string setting)
        {
            var settingName = SettingNameBuilder.GetName(feature, setting);

            _settingsProvider.DeleteSetting(settingName);

            SettingsCache.Remove(settingName);
        }


        /// <summary>
        /// Gets the caching duration
        /// </summary>
        /// <returns>Caching duration in seconds</returns>
        internal int GetCachingDuration()
        {
            // Resolves to SettingsService.CachingDurationInSeconds.
            var settingName = SettingNameBuilder.GetName(SettingsServiceFeatureName, CachingDurationInSecondsSettingName);

            // Check if the setting is already cached.
            if (SettingsCache.Get(settingName) is int cachedDuration)
            {
                return cachedDuration;
            }

            // If not in cache, get it from the settings provider.
            var settingDocument = _settingsProvider.GetSetting(settingName);

            // If the setting is found and can be parsed, use it; otherwise, use the default.
            if (settingDocument == null || !int.TryParse(settingDocument, out var duration))
            {
                duration = DefaultCachingDurationInSeconds;
            }

            // Cache the setting duration for 24 hours
            SettingsCache.Add(settingName, duration, new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.UtcNow.AddSeconds(DefaultCachingDurationCachingTimeInSeconds) });
            return duration;
        }


        /// <summary>
        /// Tries to get the settings from the cache.
        /// </summary>
        private static bool TryGetValueFromCache<T>(string name, out T result)
        {
            var cacheResult = SettingsCache.Get(name);
            if (cacheResult == null)
            {
                result = default;
                return false;
            }

            // A direct cast of whatever was cached under this name to T.
            result = (T)cacheResult;
            return true;
        }

        private string GetSettingDocument(ObfuscationOption obfuscationOption, string settingDocument)
        {
            // Callers check for null before calling, so this guard only protects direct use.
            if (settingDocument == null)
            {
                throw new ArgumentNullException(nameof(settingDocument));
            }
            
            return obfuscationOption == ObfuscationOption.Obfuscate ? Decrypt(settingDocument) : settingDocument;
        }
        
        private string Decrypt(string encryptedSetting)
        {
            // The stored JSON is read back as EncryptedSetting, and the key id recorded at save
            // time selects the key used for decryption.
            var encryptedSettingMetadata = SerializationHelper.GetDeserializeObject<EncryptedSetting>(encryptedSetting);
            var dataKey = _dataKeyServiceLazy.Value.GetKey(encryptedSettingMetadata.KeyId);
            var payload = _dataEncryptionServiceLazy.Value.Decrypt(
                encryptedSettingMetadata.GetPayloadBytes(),
                dataKey);

            // UTF-8 decoding gives back the serialized value string, which the caller then
            // deserializes as T.
            return _textEncoding.GetString(payload);
        }

        private EncryptedSetting EncryptSetting<T>(T value)
        {
            // GetKey with no id supplies the key used for new writes; its Id is stored with the
            // payload so that reads can find the same key later.
            var dataKey = _dataKeyServiceLazy.Value.GetKey();
            var payload = _dataEncryptionServiceLazy.Value.Encrypt(
                _textEncoding.GetBytes(SerializationHelper.GetSerializedValue(value)),
                dataKey);

            return new EncryptedSetting(dataKey.Id, payload);
        }
    }
}
