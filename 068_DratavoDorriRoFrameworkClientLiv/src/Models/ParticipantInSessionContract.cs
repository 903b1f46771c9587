/*
 * Describes a participant found in a session: participant and device ids, device and user display
 * names, and the session kind.
 */
using Dratavo.DorriRo.Framework.Client.LiveSupport.Enums;

namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Models;

public class ParticipantInSessionContract
{
    public Guid? MellerexParticipantId { get; set; }

    public string? MellerexDeviceId { get; set; }

    public string? DeviceName { get; set; }

    public string? UserDisplayName { get; set; }

    public ChatSessionTypes ChatSessionsType { get; set; }
}
