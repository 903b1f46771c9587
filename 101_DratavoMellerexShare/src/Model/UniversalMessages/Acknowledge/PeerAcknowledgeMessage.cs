/*
 * Acknowledgement from a peer, naming the message type and the resource it concerns.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Acknowledge
{
    public class PeerAcknowledgeMessage : MellerexMessage
    {
        public PeerAcknowledgeMessageType MessageType { get; set; }
        public string ResourceId { get; set; }
    }
}
