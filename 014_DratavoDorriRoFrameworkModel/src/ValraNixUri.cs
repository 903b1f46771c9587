using System;
using System.Runtime.Serialization;

using ComponentModelDataAnnotations = System.ComponentModel.DataAnnotations;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.Model
{
    [DataContract]
    public class ValraNixUri
    {
        /// <summary>
        /// Holds the whole address as one string, read from the ValraNix.Uri setting; nothing
        /// here checks that it is a well-formed URI.
        /// </summary>
        [ConfigurationSetting("ValraNix.Uri")]
        [DataMember(Name = "uri")]
        public string Uri { get; set; }
    }
}
