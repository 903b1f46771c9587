using System.Collections.Generic;
using System.Configuration;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// One entry of the "restApis" section:
    /// <code>
    /// &lt;add name="..." baseUri="https://host/path" portNumber="443" isUntrustedCertificate="false"&gt;
    ///   &lt;apiEndPoints&gt;&lt;add name="..." path="..." /&gt;&lt;/apiEndPoints&gt;
    /// &lt;/add&gt;
    /// </code>
    /// </summary>
    public class RestApiConfigElement : ConfigurationElement, IRestApiConfig
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get => (string)this["name"];
            set => this["name"] = value;
        }

        [ConfigurationProperty("baseUri", IsRequired = true)]
        public string BaseUri
        {
            get => (string)this["baseUri"];
            set => this["baseUri"] = value;
        }

        [ConfigurationProperty("portNumber", IsRequired = false, DefaultValue = 443)]
        public int PortNumber
        {
            get => (int)this["portNumber"];
            set => this["portNumber"] = value;
        }

        [ConfigurationProperty("certificatePath", IsRequired = false, DefaultValue = "")]
        public string CertificatePath
        {
            get => (string)this["certificatePath"];
            set => this["certificatePath"] = value;
        }

        [ConfigurationProperty("certificateSerialNumber", IsRequired = false, DefaultValue = "")]
        public string CertificateSerialNumber
        {
            get => (string)this["certificateSerialNumber"];
            set => this["certificateSerialNumber"] = value;
        }

        [ConfigurationProperty("isUntrustedCertificate", IsRequired = false, DefaultValue = false)]
        public bool IsUntrustedCertificate
        {
            get => (bool)this["isUntrustedCertificate"];
            set => this["isUntrustedCertificate"] = value;
        }

        [ConfigurationProperty("apiEndPoints", IsRequired = false)]
        public EndPointConfigElementCollection EndPoints => (EndPointConfigElementCollection)this["apiEndPoints"];

        IEnumerable<IEndPointConfig> IRestApiConfig.ApiEndPoints => EndPoints;
    }
}
