using System.Configuration;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.SelfHost.Security
{
    /// <summary>
    /// The "cspConfig" section: the sources the Content-Security-Policy allows and the CORS origins.
    /// <code>
    /// &lt;cspConfig&gt;
    ///   &lt;urls&gt;&lt;add type="connect-src" url="https://..." /&gt;&lt;/urls&gt;
    ///   &lt;corsUrls&gt;&lt;add url="https://..." /&gt;&lt;/corsUrls&gt;
    /// &lt;/cspConfig&gt;
    /// </code>
    /// </summary>
    public class ContentSecurityPolicyConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("urls", IsRequired = false)]
        public SrcEntryCollection Urls => (SrcEntryCollection)this["urls"];

        [ConfigurationProperty("corsUrls", IsRequired = false)]
        public SrcEntryCollection CorsUrls => (SrcEntryCollection)this["corsUrls"];
    }

    /// <summary>
    /// A source of a directive, such as type "img-src" and url "https://images.example".
    /// </summary>
    public class SrcEntry : ConfigurationElement
    {
        [ConfigurationProperty("type", IsRequired = false, DefaultValue = "")]
        public string Type
        {
            get => (string)this["type"];
            set => this["type"] = value;
        }

        [ConfigurationProperty("url", IsRequired = true)]
        public string Url
        {
            get => (string)this["url"];
            set => this["url"] = value;
        }
    }

    /// <summary>
    /// Source entries.
    /// </summary>
    public class SrcEntryCollection : GenericConfigCollection<SrcEntry>
    {
        protected override string UniqueIdAttribute => "url";

        // One url may stand under several directives, so the directive is part of the key.
        protected override object GetElementKey(ConfigurationElement element) => (((SrcEntry)element).Type, ((SrcEntry)element).Url);
    }
}
