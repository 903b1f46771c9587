using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Messages;

/// <summary>
/// Error body sent when accepting a support request fails for any other reason.
/// </summary>
public class GenericSupportRequestErrorMessage : ExceptionMessage
{
    public int SupportRequestId { get; set; }
    public string DeviceId { get; set; }
}
