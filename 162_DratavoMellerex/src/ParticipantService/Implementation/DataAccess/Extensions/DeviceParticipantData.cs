/*
 * Extends ParticipantData with device-only fields, which ParticipantDataConverter copies
 * one-to-one onto a DeviceParticipant; FamilyId and McConnectionId may be null.
 */
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.ParticipantService.Model;

namespace Dratavo.Mellerex.ParticipantService.Implementation.DataAccess.Extensions;

public class DeviceParticipantData : ParticipantData
{
    public int? FamilyId { get; set; }

    public bool IsAgentOnline { get; set; }

    public string OsVersion { get; set; }

    public int? McConnectionId { get; set; }

    public string GroupPath { get; set; }
}
