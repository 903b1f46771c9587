namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call
{
    public enum CallInviteRejectReason
    {
        /// <summary>
        /// This is generic reason used when invitee clicks on Reject button
        /// </summary>
        Generic,

        /// <summary>
        /// Used when invitee timeout before it can answer to a call.
        /// </summary>
        Timeout,

        /// <summary>
        /// NotSupported is 2 and has no description; Generic is zero and the default.
        /// </summary>
        NotSupported
    }
}
