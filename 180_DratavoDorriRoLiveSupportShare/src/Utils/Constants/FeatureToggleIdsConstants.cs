/*
 * Feature toggle ids whose values come from nameof, so each value equals its constant's name and
 * renaming a constant changes its id.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Constants
{
    public static class FeatureToggleIdsConstants
    {
        public const string MellerexPresenceTech = nameof(MellerexPresenceTech);
        public const string MellerexPresenceDev = nameof(MellerexPresenceDev);
    }
}
