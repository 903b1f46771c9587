/*
 * Extends the base participant with device data: family and connection IDs, OS version, agent
 * online flag and group path.
 */
namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model
{
    public class DeviceParticipant : MellerexParticipant
    {
        public int? FamilyId { get; set; }
        public string OsVersion { get; set; }
        public int? McConnectionId { get; set; }
        public bool IsAgentOnline { get; set; }
        public string GroupPath { get; set; }
    }
}
