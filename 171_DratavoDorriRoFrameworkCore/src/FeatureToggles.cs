namespace Dratavo.DorriRo.Framework.Core
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Reflection;

    using log4net;

    /// <summary>
    /// A static class that provides configuration for the feature Toggles
    /// </summary>
    public static class FeatureToggles
    {
        /// <summary>
        /// Shared by every lookup; created once when the type is first used.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(FeatureToggles));

        /// <summary>
        /// Null until first read or set; the getter then loads it from configuration.
        /// </summary>
        private static IEnumerable<IFeatureToggle> toggles;

        /// <summary>
        /// Gets or sets a value indicating whether to activate the Readonly Mode feature
        /// </summary>
        /// <value>
        /// <c>true</c> if Readonly Mode feature is enabled; otherwise, <c>false</c>.
        /// </value>
        public static bool IsReadonlyModeEnabled
        {
            get => isReadonlyModeEnabled;

            set
            {
                // The writable set is captured only when read-only mode is switched on, so toggles
                // changed afterwards are not seen until it is set to true again.
                if (value)
                {
                    PopulateWritableToggles();
                }

                // Assigned after the set is built, so a thread that sees the flag true finds the
                // writable set already there.
                isReadonlyModeEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the feature toggles that we manage
        /// </summary>
        public static IEnumerable<IFeatureToggle> Toggles
        {
            get
            {
                if (toggles == null)
                {
                    // The section handler is expected to return something enumerable as toggles; a
                    // section of another type makes this cast throw.
                    toggles = (IEnumerable<IFeatureToggle>)ConfigurationManager.GetSection("featureToggles");
                    if (toggles == null)
                    {
                        Log.Error("Failed to load the featureToggles configuration section.  Setting default toggle values.");
                        // Fallback builds one disabled toggle per public constant in
                        // FeatureToggleIds, so every known id still resolves and reads as off.
                        toggles = typeof(FeatureToggleIds)
                            .GetFields(BindingFlags.Public | BindingFlags.Static)
                            .Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                            .ToList()
                            .Select(
                                t => new FeatureToggleConfigElement { Id = t.Name, IsEnabled = false }).ToList();
                    }
                    else
                    {
                        Log.Info("Successfully Loaded Feature Toggles from Configuration.");
                    }
                }

                return toggles;
            }

            // Setting null makes the next read reload from configuration.
            set => toggles = value;
        }

        /// <summary>
        /// Determines whether the feature toggle with the specified id is enabled.
        /// </summary>
        /// <param name="featureToggleId">
        /// The feature toggle id.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// Feature Toggle Is Not Present
        /// </exception>
        public static bool IsEnabled(string featureToggleId)
        {
            // Empty and whitespace-only ids also raise ArgumentNullException, not
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(featureToggleId))
            {
                throw new ArgumentNullException(nameof(featureToggleId));
            }

            // If Readonly Mode is true, we might end up not seeing some other feature toggles here, but we want to acknowledge only the valid Readonly Mode toggles
            bool toggle;
            // In read-only mode an unknown id returns false instead of throwing, and only ids
            // enabled when the mode was switched on read as true.
            if (isReadonlyModeEnabled)
            {
                // This HashSet uses an ordinal case-insensitive comparer, so this lookup ignores
                // case, like the lookup in normal mode.
                toggle = writableToggles.Contains(featureToggleId);
            }
            else
            {
                // SingleOrDefault throws if two toggles share an id differing only by case; a
                // missing id throws InvalidOperationException.
                var featureToggle = Toggles.SingleOrDefault(ft => ft.Id.Equals(featureToggleId, StringComparison.OrdinalIgnoreCase)) ??
                         throw new InvalidOperationException($"Feature Toggle Is Missing: {featureToggleId}");
                toggle = featureToggle.IsEnabled;
            }

            return toggle;
        }

        /// <summary>
        /// List of writable feature toggles that will still work when isReadonlyModeEnabled
        /// </summary>
        private static HashSet<string> writableToggles;

        /// <summary>
        /// Indicates whether isReadonlyModeEnabled feature is on or off globally 
        /// </summary>
        private static bool isReadonlyModeEnabled;

        /// <summary>
        /// Reads Toggles, so switching on read-only mode may trigger the configuration load.
        /// </summary>
        private static void PopulateWritableToggles()
        {
            // Make changes here if we need any more features to be active in isReadonlyModeEnabled
            writableToggles = new HashSet<string>(Toggles.Where(x => x.IsEnabled).Select(x => x.Id), StringComparer.OrdinalIgnoreCase);
        }
    }
}
