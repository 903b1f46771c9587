/*
 * Data contract holding one URI string, bound to the "ValraNix.Uri" configuration setting and
 * serialized as "uri".
 */
using System;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Framework.Model
{
    [DataContract]
    public class ValraNixUri
    {
        [DataMember(Name = "uri")]
        [ConfigurationSetting("ValraNix.Uri")]
        public string Uri { get; set; }
    }
}
