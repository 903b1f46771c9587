/*
 * Acknowledges a peer message, naming the acknowledgement type and the resource concerned.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Acknowledge;

public class PeerAcknowledgeMessage : MellerexMessage
{
    public PeerAcknowledgeMessageType MessageType { get; set; }
    public string ResourceId { get; set; }
}
