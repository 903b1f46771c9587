namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Acknowledge
{
    /// <summary>
    /// All the message types that supports a Peer Ack.
    /// </summary>
    public enum PeerAcknowledgeMessageType
    {
        CallInvite = 0,
        RoomUpdateActivity =1,
        SrChange = 2
    }
}
