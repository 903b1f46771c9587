using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Messages;

/// <summary>
/// Error body sent when an accepted support request is already closed.
/// </summary>
public class SupportRequestAlreadyClosedExceptionMessage : ExceptionMessage
{
    public int SupportRequestId { get; set; }
    public bool HasBeenResolved { get; set; }
}
