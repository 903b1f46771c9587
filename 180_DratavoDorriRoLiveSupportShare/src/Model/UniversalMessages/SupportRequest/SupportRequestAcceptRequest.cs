/*
 * Message body whose only field is the integer Id of a support request.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;

public class SupportRequestAcceptRequest : MellerexMessage
{
    public int Id { get; set; }
}
