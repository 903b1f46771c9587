/*
 * Reads the process's application configuration file through
 * System.Configuration.ConfigurationManager and exposes it behind IConfigurationManager.
 * AppSettings and ConnectionStrings pass straight through. GetConnectionString and both GetSection
 * overloads throw an exception that names the missing entry instead of returning null. One shared
 * instance is created when the type loads and is reached through Default, which callers may
 * replace with another IConfigurationManager.
 */
using Dratavo.DorriRo.Framework.Core.Configuration;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using CfgMan = System.Configuration.ConfigurationManager;

namespace Dratavo.DorriRo.Framework.Core.Configuration
{
    /// <inheritdoc />
    public class ConfigurationManager : IConfigurationManager
    {
        /// <summary>
        /// Created eagerly so Default has a value before anything assigns it. Volatile makes an
        /// instance written through the setter visible to reads on other threads without a lock.
        /// </summary>
        private static volatile IConfigurationManager defaultInstance = new ConfigurationManager();

        /// <summary>
        /// Gets the default <see cref="IConfigurationManager"/> instance.
        /// </summary>
        public static IConfigurationManager Default
        {
            get { return defaultInstance; }
            set { defaultInstance = value; }
        }

        /// <inheritdoc />
        public NameValueCollection AppSettings
        {
            get { return CfgMan.AppSettings; }
        }

        /// <inheritdoc />
        public ConnectionStringSettingsCollection ConnectionStrings
        {
            get { return CfgMan.ConnectionStrings; }
        }

        /// <inheritdoc />
        public string GetConnectionString(string connectionStringName)
        {
            string connectionString = null;
            // The collection's name indexer yields null for an unknown name, so a missing entry
            // reaches the throw below instead of failing here.
            ConnectionStringSettings connectionStringSettings = ConnectionStrings[connectionStringName];

            if (connectionStringSettings != null)
            {
#pragma warning disable S4792 // Should be fixed in https://github.com/SonarSource/sonar-dotnet/issues/9622
                connectionString = connectionStringSettings.ConnectionString;
#pragma warning restore S4792
            }

            // Only null throws, so an entry that exists with an empty connection string is
            // returned as it is.
            if (connectionString == null)
            {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture, "{0} Connection string not found", connectionStringName));
            }

            return connectionString;
        }

        /// <inheritdoc />
        public object GetSection(string sectionName)
        {
            // The framework call returns null when no section of that name is declared, and that
            // case becomes an InvalidOperationException.
            object section = CfgMan.GetSection(sectionName);

            if (section == null)
            {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture, "Failed to load configuration section {0}",
                        sectionName));
            }

            return section;
        }

        /// <inheritdoc />
        public T GetSection<T>(string sectionName) where T : class
        {
            // Goes through the non-generic overload, so a missing section throws
            // InvalidOperationException there. A section that exists but is of another class turns
            // null under the as-cast and throws InvalidCastException here instead.
            T section = GetSection(sectionName) as T;

            if (section == null)
            {
                throw new InvalidCastException(
                    string.Format(CultureInfo.InvariantCulture, "Failed to convert section: {0} to type: {1}", sectionName, typeof(T)));
            }

            return section;
        }
    }
}
