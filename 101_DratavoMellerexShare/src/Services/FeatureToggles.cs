namespace Dratavo.Mellerex.Share.Services
{
    public static class FeatureToggles
    {
        /// <summary>
        /// Base function used to check if feature is enabled.
        /// </summary>
        /// <param name="featureToggleId"></param>
        /// <returns></returns>
        public static bool IsEnabled(string featureToggleId) => HelpDesk.Framework.Core.FeatureToggles.IsEnabled(featureToggleId);
    }
}
