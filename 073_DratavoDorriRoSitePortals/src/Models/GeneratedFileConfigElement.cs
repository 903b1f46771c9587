/*
 * Describes one generated file as configuration attributes read and written through the base
 * indexer. Entries are keyed by id; id, virtualPath, file and contentType must be present, while
 * angularValue may be omitted.
 */
using System.Configuration;

namespace Dratavo.DorriRo.Site.Portals.Models
{
    public class GeneratedFileConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("id", IsKey = true, IsRequired = true)]
        public string Id
        {
            get => (string)this["id"];
            set => this["id"] = value;
        }

        [ConfigurationProperty("virtualPath", IsRequired = true)]
        public string VirtualPath
        {
            get => (string)this["virtualPath"];
            set => this["virtualPath"] = value;
        }

        [ConfigurationProperty("file", IsRequired = true)]
        public string File
        {
            get => (string)this["file"];
            set => this["file"] = value;
        }

        /// <summary>
        /// The only optional attribute, declared with no default value.
        /// </summary>
        [ConfigurationProperty("angularValue", IsRequired = false)]
        public string AngularValue
        {
            get => (string)this["angularValue"];
            set => this["angularValue"] = value;
        }

        /// <summary>
        /// Required, but not checked here as a MIME type; any string is accepted.
        /// </summary>
        [ConfigurationProperty("contentType", IsRequired = true)]
        public string ContentType
        {
            get => (string)this["contentType"];
            set => this["contentType"] = value;
        }      
    }
}
