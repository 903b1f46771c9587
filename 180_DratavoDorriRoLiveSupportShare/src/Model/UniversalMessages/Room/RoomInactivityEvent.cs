namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

/// <summary>
///  Right now it is use to simulate session inactivity in our session.
///  In future, it is supposed to be use for the purpose of Room inactivity.
/// </summary>
public class RoomInactivityEvent : RoomMessage
{
    /// <summary>
    /// Expires in specified milliseconds
    /// </summary>
    public int ExpiresIn { get; set; }
}
