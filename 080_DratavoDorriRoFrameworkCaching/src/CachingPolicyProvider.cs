/*
 * Decides per configuration type whether it may be cached. A type is cacheable only when none of
 * its public instance properties carries a ConfigurationSettingAttribute with EncryptToStorage
 * set. Answers are kept in a static dictionary, so the reflection normally runs once per type.
 */
namespace Dratavo.DorriRo.Framework.Caching
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reflection;
    using Dratavo.DorriRo.Framework.Configuration;

    public class CachingPolicyProvider
    {
        private static readonly ConcurrentDictionary<Type, bool> IsTypeCacheable = new ConcurrentDictionary<Type, bool>();

        public bool IsCacheable<T>()
        {
            var type = typeof(T);
            return IsTypeCacheable.GetOrAdd(type, configurationType => HasNoEncryptedSettings(configurationType));
        }

        private bool HasNoEncryptedSettings(Type configurationType)
        {
            return !configurationType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                .Select(propertyInfo => propertyInfo.GetCustomAttribute<ConfigurationSettingAttribute>())
                .Any(configurationSettingAttribute => configurationSettingAttribute?.EncryptToStorage ?? false);
        }
    }
}
