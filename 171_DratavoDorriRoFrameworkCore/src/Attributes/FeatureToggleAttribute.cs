/*
 * Marks a class, constructor, method or parameter as tied to feature toggles and decides whether
 * it is on. IsEnabled requires the toggle named by the constructor argument to be on and the one
 * in DisableWithFeatureToggle to be off. It asks FeatureToggles.IsEnabled again on every call.
 */
namespace Dratavo.DorriRo.Framework.Core.Attributes
{
    /// <summary>
    /// Represents the feature available on DorriRo client application.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class FeatureToggleAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureToggleAttribute"/> class.
        /// </summary>
        public FeatureToggleAttribute()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureToggleAttribute"/> class.
        /// </summary>
        /// <param name="enableWithFeatureToggle">Feature toggle which controls feature availability</param>
        public FeatureToggleAttribute(string enableWithFeatureToggle)
        {
            EnableWithFeatureToggle = enableWithFeatureToggle;
        }

        /// <summary>
        /// Gets a feature toggle which enables feature availability.
        /// </summary>
        public string EnableWithFeatureToggle { get; }

        /// <summary>
        /// Gets or sets a feature toggle which disables feature availability.
        /// </summary>
        public string DisableWithFeatureToggle { get; set; }

        /// <summary>
        /// Determines whether feature related to this attribute is enabled.
        /// </summary>
        /// <returns>True if feature is enabled, False otherwise.</returns>
        public bool IsEnabled()
        {
            // Starts as true, so an attribute with neither toggle set, such as one built with the
            // parameterless constructor, reports enabled. A null or empty name skips its check.
            var result = true;
            if (!string.IsNullOrEmpty(this.EnableWithFeatureToggle))
            {
                result &= FeatureToggles.IsEnabled(this.EnableWithFeatureToggle);
            }

            if (!string.IsNullOrEmpty(this.DisableWithFeatureToggle))
            {
                // The two checks are combined with AND. With Enable "A" and Disable "B", the
                // feature is on only when A is on and B is off. The disable toggle is set as a
                // named argument, e.g. [FeatureToggle("A", DisableWithFeatureToggle = "B")].
                result &= !FeatureToggles.IsEnabled(this.DisableWithFeatureToggle);
            }

            return result;
        }
    }
}
