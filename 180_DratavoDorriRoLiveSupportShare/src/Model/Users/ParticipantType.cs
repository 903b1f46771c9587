namespace Dratavo.DorriRo.LiveSupport.Share.Model.Users
{
    /// <summary>
    /// Participant Types
    /// </summary>
    public enum ParticipantType
    {
        /// <summary>
        /// Device
        /// </summary>
        Device,
        /// <summary>
        /// Technician portal
        /// </summary>
        User,
        /// <summary>
        /// Anonymous user
        /// </summary>
        Anonymous,
        Agent,
        Host,
        MellerexMember,
        Member,
        Technician,
        XUser
    }
}
