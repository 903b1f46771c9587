/*
 * Puts the shared configuration cache in front of the base configuration provider. Reads build a
 * ConfigurationKey from the type plus this provider's group and user. A hit returns a clone; a
 * miss loads from the base provider and stores cacheable results without publishing. Updates and
 * deletes go to the base provider first and then replace or remove the cache entry with a
 * published message, while ClearCache only drops the entry. CachingPolicyProvider decides
 * cacheability and excludes types with encrypted settings.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using log4net;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;

namespace Dratavo.DorriRo.Framework.Caching
{
    public class CachingConfigurationProvider : DefaultConfigurationProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CachingConfigurationProvider));

        private IConfigurationCacheProvider ConfigurationCacheProvider
        {
            get;
        }

        /// <summary>
        /// The shorter constructors chain to the full one, passing null for the encryption key,
        /// group, user and assume-role values they do not take.
        /// </summary>
        public CachingConfigurationProvider(IConfigurationCacheProvider configurationCacheProvider, ISettingsDataProvider settingsDataProvider)
            : this(configurationCacheProvider, settingsDataProvider, null)
        {
        }

        public CachingConfigurationProvider(IConfigurationCacheProvider configurationCacheProvider, ISettingsDataProvider settingsDataProvider, IEncryptionKey encryptionKey)
            : this(configurationCacheProvider, settingsDataProvider, encryptionKey, null, null, null)
        {
        }

        /// <summary>
        /// Each instance creates its own policy provider, but the per-type answers live in a static
        /// dictionary and are shared.
        /// </summary>
        private CachingPolicyProvider CachingPolicyProvider
        {
            get;
        } = new CachingPolicyProvider();

        public CachingConfigurationProvider(IConfigurationCacheProvider configurationCacheProvider, ISettingsDataProvider settingsDataProvider, IEncryptionKey encryptionKey, int? groupId, Guid? userInfoPublicId, bool? isAssumeRole)
            : base(settingsDataProvider, encryptionKey, groupId, userInfoPublicId, isAssumeRole)
        {
            ConfigurationCacheProvider = configurationCacheProvider;
        }

        public override T ReadConfiguration<T>(bool skipGroupSpecific)
        {
            Log.TraceBegin();
            var configurationKey = BuildConfigurationKey<T>();

            T configuration;
            object cachedValue = null;
            // When skipGroupSpecific is true, the cache is bypassed for both lookup and storing,
            // so such reads always reach the base provider.
            if (!skipGroupSpecific && ConfigurationCacheProvider.TryGetValue(configurationKey, out cachedValue))
            {
                // A clone of the cached instance is returned. Add stores its own clone, so later
                // changes by the caller do not reach the cache, and neither do changes to this
                // returned object.
                configuration = (T)global::Dratavo.DorriRo.Framework.Caching.ConfigurationCacheProvider.CloneValue((T)cachedValue);
                Log.DebugFormat(CultureInfo.InvariantCulture, "CP[{0:X}] CCP[{1:X}]: cached config: \r\n{2}\r\nfor {3}", GetHashCode(), ConfigurationCacheProvider.GetHashCode(), global::Dratavo.DorriRo.Framework.Caching.ConfigurationCacheProvider.SerializeConfiguration(configuration), configurationKey);
            }
            else
            {
                configuration = base.ReadConfiguration<T>(skipGroupSpecific);
                // The mask goes on a clone because MaskBuilder overwrites properties in place.
                // Masking the loaded object would hand the mask text back to the caller.
                var modifiedCConfiguration = MaskBuilder.MaskSensitiveConfigurationForLog(global::Dratavo.DorriRo.Framework.Caching.ConfigurationCacheProvider.CloneValue(configuration));
                Log.DebugFormat(CultureInfo.InvariantCulture, "CP[{0:X}] CCP[{1:X}]: loaded DB config: \r\n{2}\r\nfor {3}", GetHashCode(), ConfigurationCacheProvider.GetHashCode(), global::Dratavo.DorriRo.Framework.Caching.ConfigurationCacheProvider.SerializeConfiguration(modifiedCConfiguration), configurationKey);
                if (!skipGroupSpecific && CachingPolicyProvider.IsCacheable<T>())
                {
                    // Passing false stores the value locally without publishing a message.
                    ConfigurationCacheProvider.Add(configurationKey, configuration, false);
                }
            }

            Log.TraceEnd();
            return configuration;
        }

        public override T UpdateConfiguration<T>(T configuration)
        {
            return UpdateConfiguration(configuration, false);
        }

        public override T UpdateConfiguration<T>(T configuration, bool ignoreGroupSettingsWhenNoGroupId)
        {
            Log.TraceBegin();

            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            var configurationKey = BuildConfigurationKey<T>();

            // The cache receives the value the base provider returns, not the argument, and only
            // after that call returns. The Add publishes an Edit message.
            var resultConfiguration = base.UpdateConfiguration(configuration, ignoreGroupSettingsWhenNoGroupId);
            if (CachingPolicyProvider.IsCacheable<T>())
            {
                ConfigurationCacheProvider.Add(configurationKey, resultConfiguration, true);
            }

            Log.TraceEnd();
            return resultConfiguration;
        }

        public override void DeleteConfiguration(Type configurationType)
        {
            Log.TraceBegin();

            if (configurationType == null)
            {
                throw new ArgumentNullException(nameof(configurationType));
            }

            var configurationKey = BuildConfigurationKey(configurationType);

            // Storage is deleted first. Remove then uses its default, which publishes a Delete
            // message. Unlike read and update, this runs for every type, cacheable or not.
            base.DeleteConfiguration(configurationType);

            ConfigurationCacheProvider.Remove(configurationKey);
            Log.TraceEnd();
        }
        public void ClearCache<T>(bool sendUpdates)
            where T : new()
        {
            // This class never adds entries for non-cacheable types, so it skips the removal and
            // the message.
            if (!CachingPolicyProvider.IsCacheable<T>())
            {
                return;
            }
            var configurationKey = BuildConfigurationKey<T>();
            ConfigurationCacheProvider.Remove(configurationKey, sendUpdates);
        }

        private ConfigurationKey BuildConfigurationKey(Type type)
        {
            // BuildKey drops the group or user part when the type has no such settings. For
            // example, a type with only global settings maps to one key for every group and user.
            return ConfigurationKey.BuildKey(GroupId, UserInfoPublicId, type);
        }

        private ConfigurationKey BuildConfigurationKey<T>()
            where T : new()
        {
            var type = typeof(T);
            return BuildConfigurationKey(type);
        }
    }
}
