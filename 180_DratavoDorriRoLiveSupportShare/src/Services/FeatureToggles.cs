/*
 * Forwards feature toggle checks by id unchanged to the framework's FeatureToggles.IsEnabled.
 */
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.LiveSupport.Share.Services;

public static class FeatureToggles
{
    public static bool IsEnabled(string featureToggleId)
    {
        return Framework.Core.FeatureToggles.IsEnabled(featureToggleId);
    }
}
