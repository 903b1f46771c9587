using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;

/// <summary>
/// Request state change; notification and timeout are optional.
/// </summary>
public class SupportRequestChangedEvent : MellerexMessage
{
    public Model.SupportRequest.SupportRequest Request { get; set; }
    /// <summary>
    /// Null when no queue notification applies.
    /// </summary>
    public SupportQueueNotificationState? Notification { get; set; }

    /// <summary>
    /// Provides the amount of time in second for support request to expire and time out.
    /// </summary>
    public int? TimeoutSec { get; set; }
}
