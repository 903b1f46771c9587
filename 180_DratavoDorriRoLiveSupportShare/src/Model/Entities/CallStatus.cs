namespace Dratavo.DorriRo.LiveSupport.Share.Model.Entities
{
    /// <summary>
    /// Active is zero, so an unset status reads as Active, not New.
    /// </summary>
    public enum CallStatus
    {
        /// <summary>
        /// Peers are in signaling and/or media sync at least 1 peer is actively joined
        /// </summary>
        Active,
        Expired,
        New,
        Completed,
        Ended,
        Finished,
        InProgress,
        Ongoing,
        Pending,
        Waiting
    }
}
