/*
 * Maps a configuration section's attributes and child collections onto typed properties, reading
 * and writing each through the base indexer under its XML name. Every property is optional: both
 * flags default to false, the two collections to null, and noCacheFiles to an empty string.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Site.Portals.Models
{
    [ExcludeFromCodeCoverage]
    public class FileServerConfigSection : ServiceConfigSection
    {
        [ConfigurationProperty("useWelcomePage", IsRequired = false, DefaultValue = false)]
        public bool UseWelcomePage
        {
            get => (bool)this["useWelcomePage"];
            set => this["useWelcomePage"] = value;
        }

        [ConfigurationProperty("useErrorPage", IsRequired = false, DefaultValue = false)]
        public bool UseErrorPage
        {
            get => (bool)this["useErrorPage"];
            set => this["useErrorPage"] = value;
        }

        /// <summary>
        /// Keyed by virtualPath, while the generatedFiles collection below is keyed by id.
        /// </summary>
        [ConfigurationProperty("virtualDirectories", IsRequired = false, DefaultValue = null)]
        public VirtualDirectoryConfigCollection VirtualDirectories
        {
            get => (VirtualDirectoryConfigCollection)this["virtualDirectories"];
            set => this["virtualDirectories"] = value;
        }

        [ConfigurationProperty("generatedFiles", IsRequired = false, DefaultValue = null)]
        public GeneratedFileConfigCollection GeneratedFiles
        {
            get => (GeneratedFileConfigCollection)this["generatedFiles"];
            set => this["generatedFiles"] = value;
        }

        /// <summary>
        /// Kept as a single unparsed string; this class neither splits nor checks it.
        /// </summary>
        [ConfigurationProperty("noCacheFiles", IsRequired = false, DefaultValue = "")]
        public string NoCacheFiles
        {
            get => (string)this["noCacheFiles"];
            set => this["noCacheFiles"] = value;
        }      
    }
}
