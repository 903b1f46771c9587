/*
 * Message body that returns one support request model.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;

public class SupportRequestSubmitResponse : MellerexMessage
{
    public Model.SupportRequest.SupportRequest Request { get; set; }
}
