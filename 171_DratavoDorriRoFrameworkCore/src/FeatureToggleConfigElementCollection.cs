namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// The feature toggles of the featureToggles configuration section.
    /// </summary>
    public class FeatureToggleConfigElementCollection : GenericConfigCollection<FeatureToggleConfigElement>
    {
        /// <summary>
        /// Elements are keyed by their id attribute.
        /// </summary>
        protected override string UniqueIdAttribute
        {
            get => "id";
        }
    }
}
