namespace Dratavo.DorriRo.Framework.Core
{
    using System.Configuration;

    /// <summary>
    /// One feature toggle of the featureToggles configuration section, e.g. <c>&lt;add id="Swagger" isEnabled="true" /&gt;</c>.
    /// </summary>
    public class FeatureToggleConfigElement : ConfigurationElement, IFeatureToggle
    {
        [ConfigurationProperty("id", IsKey = true, IsRequired = true)]
        public string Id
        {
            get => (string)this["id"];
            set => this["id"] = value;
        }

        [ConfigurationProperty("isEnabled", IsRequired = false, DefaultValue = false)]
        public bool IsEnabled
        {
            get => (bool)this["isEnabled"];
            set => this["isEnabled"] = value;
        }
    }
}
