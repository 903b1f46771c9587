/*
 * Data contract for an endpoint's host, transport, path and port, each bound to a configuration
 * setting, which Url combines into one absolute address.
 */
using System;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;
using System.ComponentModel;

namespace Dratavo.HelpDesk.Framework.Model
{
    [DataContract]
    public class ValraNixUriParts
    {
        [DataMember(Name = "host")]
        [DefaultValue("localhost")]
        [ConfigurationSetting("ValraNix.Host")]
        public string Host
        {
            get;
            set;
        }

        [DataMember(Name = "transport")]
        [DefaultValue("https")]
        [ConfigurationSetting("ValraNix.Transport")]
        public string Transport
        {
            get;
            set;
        }

        [DataMember(Name = "path")]
        [DefaultValue("/sotixsight")]
        [ConfigurationSetting("ValraNix.Path")]
        public string Path
        {
            get;
            set;
        }

        [DataMember(Name = "port")]
        [DefaultValue(443)]
        [ConfigurationSetting("ValraNix.Port")]
        public int Port
        {
            get;
            set;
        }

        public string Url
        {
            get { return new UriBuilder(Transport, Host, Port, Path).Uri.AbsoluteUri; }
        }
    }
}
