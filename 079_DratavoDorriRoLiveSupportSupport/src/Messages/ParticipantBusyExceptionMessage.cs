using System;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Messages;

/// <summary>
/// Error body sent when the technician accepting a support request is busy with the device.
/// </summary>
public class ParticipantBusyExceptionMessage : ExceptionMessage
{
    public Guid MellerexParticipantId { get; set; }
    public string UserDisplayName { get; set; }
    public string DeviceId { get; set; }
    public Guid MellerexDeviceId { get; set; }
    public string DeviceName { get; set; }
}
