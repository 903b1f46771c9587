/*
 * Participant record with device fields (family, agent online state, OS version, connection id,
 * group path) that ParticipantDataConverter copies into DeviceParticipant.
 */
namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.DataAccess.Extensions;

using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

public class DeviceParticipantData : ParticipantData
{
    public int? FamilyId { get; set; }
    public bool IsAgentOnline { get; set; }
    public string? OsVersion { get; set; }
    public int? McConnectionId { get; set; }
    public string? GroupPath { get; set; }
}
