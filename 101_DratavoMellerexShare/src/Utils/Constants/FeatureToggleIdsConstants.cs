/*
 * String identifiers for feature toggles. Each value equals the name of its own constant.
 */
namespace Dratavo.Mellerex.Share.Utils.Constants
{
    /// <summary>
    ///     Holds the FT constants.
    /// </summary>
    public static class FeatureToggleIdsConstants
    {
        public const string MellerexPresenceTech = "MellerexPresenceTech";

        public const string MellerexPresenceDev = "MellerexPresenceDev";
    }
}
