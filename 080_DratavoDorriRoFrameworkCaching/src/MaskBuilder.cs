/*
 * Replaces the values of encrypted settings with a fixed mask so a configuration can be logged. It
 * changes the given object in place and returns that same object, which is why callers pass a
 * clone.
 */
using System.Reflection;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Caching
{
    public static class MaskBuilder
    {
        public static T MaskSensitiveConfigurationForLog<T>(T configuration)
            where T : new()
        {
            var mask = "****";
            foreach (var property in configuration.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attribute = property.GetCustomAttribute<ConfigurationSettingAttribute>();
                // Only properties marked EncryptToStorage that hold a non-null value are masked;
                // null values stay null.
                if (attribute != null && attribute.EncryptToStorage && configuration.GetPropertyValue(property.Name) != null)
                {
                    configuration.SetPropertyValue(property.Name, mask);
                }
            }

            return configuration;
        }
    }
}
