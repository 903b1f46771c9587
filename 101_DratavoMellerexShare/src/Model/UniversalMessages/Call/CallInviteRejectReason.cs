namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    /// <summary>
    /// Represents the reasons for initial invite rejection.
    /// </summary>
    public enum CallInviteRejectReason
    {
        /// <summary>
        /// Generic rejection from Peer.
        /// </summary>
        Generic = 0,

        /// <summary>
        /// No ack received from Peer.
        /// </summary>
        Timeout,

        /// <summary>
        /// Peer explicitly indicated that it does not support the request.
        /// </summary>
        NotSupported,
    }
}
