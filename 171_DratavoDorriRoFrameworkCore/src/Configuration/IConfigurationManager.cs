using System.Collections.Specialized;
using System.Configuration;

namespace Dratavo.DorriRo.Framework.Core.Configuration
{
    /// <summary>
    /// Represents a strongly typed configuration accessor.
    /// </summary>
    public interface IConfigurationManager
    {
        /// <summary>
        /// Gets the <see cref="NameValueCollection"/> of appSettings.
        /// </summary>
        NameValueCollection AppSettings { get; }

        /// <summary>
        /// Gets the <see cref="ConnectionStringSettingsCollection"/>
        /// </summary>
        ConnectionStringSettingsCollection ConnectionStrings { get; }

        /// <summary>
        /// Gets connection string with specified name.
        /// </summary>
        /// <param name="connectionStringName">Name of connection string.</param>
        /// <returns>Connection string.</returns>
        string GetConnectionString(string connectionStringName);

        /// <summary>
        /// Gets configuration section with specified name.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <returns>Configuration section object.</returns>
        object GetSection(string sectionName);

        /// <summary>
        /// Gets configuration section with specified name and type.
        /// </summary>
        /// <param name="sectionName">Section name.</param>
        /// <returns>Configuration section of type <typeparamref name="T"/></returns>
        T GetSection<T>(string sectionName) where T : class;
    }
}
