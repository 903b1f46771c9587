/*
 * Describes a participant found in a session: optional Mellerex participant and device IDs, two
 * display names, and the session kind.
 */
using Dratavo.HelpDesk.Framework.Client.Mellerex.Enums;

namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Models;

public class ParticipantInSessionContract
{
    public Guid? MellerexParticipantId { get; set; }
    public string? MellerexDeviceId { get; set; }
    public string? DeviceName { get; set; }
    public string? UserDisplayName { get; set; }
    public ChatSessionTypes ChatSessionsType { get; set; }
}
