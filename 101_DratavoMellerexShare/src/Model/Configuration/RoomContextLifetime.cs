namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public enum RoomContextLifetime
    {
        /// <summary>
        /// Defines the lifecycle of a Context Object for rooms with long-lived context. 
        /// Context Objects with this lifetime are created when the room is created and are released to create a new Context Object when the room is destroyed.
        /// </summary>
        Persistent = 0,

        /// <summary>
        /// Defines the lifecycle of a Context Object for rooms with short-lived context.
        /// </summary>
        Transient,
    }
}
