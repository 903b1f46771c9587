/*
 * Describes one virtual directory as configuration attributes, each read and written through the
 * base indexer under its XML name. Only virtualPath is required, and it is the element key;
 * physicalPath is optional with no default. Omitted flags fall back to their defaults: directory
 * browsing, regular expressions and unknown file types are off, while serving files and default
 * files are on.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Site.Portals.Models
{
    [ExcludeFromCodeCoverage]
    public class VirtualDirectoryConfigElement : ConfigurationElement
    {
        /// <summary>
        /// Key of the element and the attribute VirtualDirectoryConfigCollection uses as its unique
        /// id, so every entry has to supply it.
        /// </summary>
        [ConfigurationProperty("virtualPath", IsKey = true, IsRequired = true)]
        public string VirtualPath
        {
            get => (string)this["virtualPath"];
            set => this["virtualPath"] = value;
        }

        [ConfigurationProperty("physicalPath", IsRequired = false)]
        public string PhysicalPath
        {
            get => (string)this["physicalPath"];
            set => this["physicalPath"] = value;
        }

        [ConfigurationProperty("enableDirectoryBrowsing", IsRequired = false, DefaultValue = false)]
        public bool EnableDirectoryBrowsing
        {
            get => (bool)this["enableDirectoryBrowsing"];
            set => this["enableDirectoryBrowsing"] = value;
        }

        [ConfigurationProperty("enableRegularExpression", IsRequired = false, DefaultValue = false)]
        public bool EnableRegularExpression
        {
            get => (bool)this["enableRegularExpression"];
            set => this["enableRegularExpression"] = value;
        }

        [ConfigurationProperty("serveFiles", IsRequired = false, DefaultValue = true)]
        public bool ServeFiles
        {
            get => (bool)this["serveFiles"];
            set => this["serveFiles"] = value;
        }

        [ConfigurationProperty("useDefaultFiles", IsRequired = false, DefaultValue = true)]
        public bool UseDefaultFiles
        {
            get => (bool)this["useDefaultFiles"];
            set => this["useDefaultFiles"] = value;
        }

        /// <summary>
        /// Empty by default, which sets no default file name here; UseDefaultFiles is a separate
        /// switch.
        /// </summary>
        [ConfigurationProperty("defaultFile", IsRequired = false, DefaultValue = "")]
        public string DefaultFile
        {
            get => (string)this["defaultFile"];
            set => this["defaultFile"] = value;
        }

        [ConfigurationProperty("serveUnknownFileTypes", IsRequired = false, DefaultValue = false)]
        public bool ServeUnknownFileTypes
        {
            get => (bool)this["serveUnknownFileTypes"];
            set => this["serveUnknownFileTypes"] = value;
        }
    }
}
