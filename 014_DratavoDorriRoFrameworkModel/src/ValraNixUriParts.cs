/*
 * Holds the ValraNix address as separate host, transport, path and port settings, and rebuilds the
 * full address from them on each read of Url.
 */
using System;
using System.Runtime.Serialization;

using ComponentModelDataAnnotations = System.ComponentModel.DataAnnotations;
using ComponentModel = System.ComponentModel;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.Model
{
    [DataContract]
    public class ValraNixUriParts
    {
        [ComponentModel.DefaultValue("localhost")]
        [ConfigurationSetting("ValraNix.Host")]
        [DataMember(Name = "host")]
        public string Host { get; set; }

        [ComponentModel.DefaultValue("https")]
        [ConfigurationSetting("ValraNix.Transport")]
        [DataMember(Name = "transport")]
        public string Transport { get; set; }

        [ConfigurationSetting("ValraNix.Path")]
        [DataMember(Name = "path")]
        [ComponentModel.DefaultValue("/sotixsight")]
        public string Path { get; set; }

        /// <summary>
        /// An unset Port reads as zero; DefaultValue does not assign 443.
        /// </summary>
        [ConfigurationSetting("ValraNix.Port")]
        [DataMember(Name = "port")]
        [ComponentModel.DefaultValue(443)]
        public int Port { get; set; }

        public string Url { 
            get 
            {
                var builder = new UriBuilder(Transport, Host, Port, Path);

                return builder.Uri.AbsoluteUri;
            } 
        }
    }
}
