/*
 * Uses reflection to collect the setting names of properties marked for encrypted storage across a
 * set of types. The public method walks each type and gathers names from the private per-type
 * scan, so results come in type order and then property order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Configuration
{
    public static class ConfigurationSettingAttributeHelper
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(ConfigurationSettingAttributeHelper));

        /// <summary>
        /// The method fetches all encrypted setting names from the given types.
        /// </summary>
        public static IEnumerable<string> GetEncryptedSettingNames(IEnumerable<Type> types)
        {
            s_logger.TraceBegin();

            var encryptedSettingNames = new List<string>();

            // A null collection throws here, after TraceBegin has already been logged.
            if (types == null)
                throw new ArgumentNullException(nameof(types));

            foreach (var type in types)
            {
                var settingNames = GetEncryptedNamesForType(type);

                // Duplicates are kept: if two types declare the same setting name, it appears
                // twice.
                encryptedSettingNames.AddRange(settingNames);
            }

            s_logger.TraceEnd();
            return encryptedSettingNames;
        }

        private static IEnumerable<string> GetEncryptedNamesForType(Type type)
        {
            var encryptedSettingNames = new List<string>();
            // Only public instance properties are scanned, so static or non-public properties are
            // ignored even if they carry the attribute.
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);

            foreach (var propertyInfo in properties)
            {
                var settingAttribute = propertyInfo.GetCustomAttribute<ConfigurationSettingAttribute>();

                if (settingAttribute != null && settingAttribute.EncryptToStorage)
                    encryptedSettingNames.Add(settingAttribute.SettingName);
            }

            return encryptedSettingNames;
        }
    }
}
