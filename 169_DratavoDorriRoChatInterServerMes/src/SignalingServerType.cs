/*
 * Server types used to choose the recipients of server requests.
 */
namespace Dratavo.DorriRo.LiveSupport.InterServerMessaging
{
    public enum SignalingServerType
    {
        Xds,
        Landanix,
        DS,
        LiveSession,
        OS1,
        Participant,
        PcPresence,
        Primary,
        Production,
        Tech,
        Xai,
        Xes,
        /// <summary>
        /// Aliases that share the values of Xds and Landanix, so both spellings compare equal.
        /// </summary>
        XDS = Xds,
        LANDANIX = Landanix
    }
}
