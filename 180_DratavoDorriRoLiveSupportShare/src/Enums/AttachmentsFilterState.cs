/*
 * Selects how attachments are filtered, with Off as the default value 0.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Enums
{
    public enum AttachmentsFilterState
    {
        Off,
        Allowlist,
        Denylist,
        /// <summary>
        /// BlackList and WhiteList are aliases that share the values of Denylist and Allowlist.
        /// </summary>
        BlackList = Denylist,
        WhiteList = Allowlist
    }
}
