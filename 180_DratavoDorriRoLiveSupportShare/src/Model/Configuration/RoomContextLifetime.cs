namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration
{
    /// <summary>
    /// Persistent is zero, so an unset lifetime keeps the room context.
    /// </summary>
    public enum RoomContextLifetime
    {
        /// <summary>
        /// Won't be disposed until app destroy even with no participants left
        /// </summary>
        Persistent,

        /// <summary>
        /// Will be disposed when no participants left (besides self participant)
        /// </summary>
        Transient,
        UntilCallEnds,
        WhileUserInRoom
    }
}
