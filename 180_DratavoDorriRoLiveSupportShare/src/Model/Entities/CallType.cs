namespace Dratavo.DorriRo.LiveSupport.Share.Model.Entities
{
    /// <summary>
    /// Call is zero, so an unset type means a two-participant call.
    /// </summary>
    public enum CallType
    {
        /// <summary>
        /// Call between two participants
        /// </summary>
        Call,

        /// <summary>
        /// Call with more than 2 participants
        /// </summary>
        GroupCall,

        /// <summary>
        /// Call from a device to all clients (read-only support for now)
        /// </summary>
        Broadcast,
        Audio,
        Group,
        Mesh,
        Human
    }
}
