using System.Collections.Specialized;
using System.Configuration;

namespace Dratavo.DorriRo.Framework.Core.Configuration
{
    /// <summary>
    /// Provides access to configuration file for the current application.
    /// </summary>
    public interface IConfigurationManager
    {
        /// <summary>
        /// Gets the AppSettings property.
        /// </summary>
        NameValueCollection AppSettings { get; }

        /// <summary>
        /// Gets the ConnectionStrings property.
        /// </summary>
        ConnectionStringSettingsCollection ConnectionStrings { get; }

        /// <summary>
        /// Gets the specified connection string from section name
        /// </summary>
        /// <param name="connectionStringName">Connection string to read</param>
        /// <returns>Connection string found</returns>
        string GetConnectionString(string connectionStringName);

        /// <summary>
        /// Retrieves a specified configuration section.
        /// </summary>
        /// <param name="sectionName">Name of the key used in configuration file section.</param>
        /// <returns>Specified <see cref="IConfiguration"/> object.</returns>
        object GetSection(string sectionName);

        /// <summary>
        /// Retrieves a specified configuration section for the current application's default configuration.
        /// </summary>
        /// <param name="sectionName">The configuration section path and name.</param>
        /// <typeparam name="T">Specified the number of type of configurations.</typeparam>
        /// <returns>The specified <see cref="IConfiguration"/> section indicated or null if the section does not exist.</returns>
        T GetSection<T>(string sectionName) where T: class;
    }
}
