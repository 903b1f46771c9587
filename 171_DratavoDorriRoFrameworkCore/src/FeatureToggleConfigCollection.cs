namespace Dratavo.DorriRo.Framework.Core
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;

    /// <summary>
    /// The featureToggles configuration section:
    /// <code>
    /// &lt;section name="featureToggles" type="Dratavo.DorriRo.Framework.Core.FeatureToggleConfigCollection, Dratavo.DorriRo.Framework.Core" /&gt;
    /// &lt;featureToggles&gt;
    ///   &lt;add id="Swagger" isEnabled="true" /&gt;
    /// &lt;/featureToggles&gt;
    /// </code>
    /// </summary>
    public class FeatureToggleConfigCollection : ConfigurationSection, IEnumerable<IFeatureToggle>
    {
        /// <summary>
        /// Gets the toggles listed in the section.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public FeatureToggleConfigElementCollection Toggles
        {
            get => (FeatureToggleConfigElementCollection)this[""];
        }

        /// <inheritdoc />
        public IEnumerator<IFeatureToggle> GetEnumerator()
        {
            return Toggles.GetEnumerator();
        }

        /// <inheritdoc />
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
