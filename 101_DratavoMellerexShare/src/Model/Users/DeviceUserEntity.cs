/*
 * Device user entity with optional device details such as family, OS version, manufacturer, model
 * and agent status. Its Type always reports Device; the inherited setter still exists, but the
 * value it stores is never read here.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Model.Users
{
    public class DeviceUserEntity : CommonUserEntity
    {
        public override ParticipantType Type => ParticipantType.Device;

        public int? FamilyId { get; set; }
        public string Family { get; set; }
        public string Kind { get; set; }
        public string OsVersion { get; set; }
        public bool? IsAgentOnline { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public int? McConnectionId { get; set; }
        public string Path { get; set; }
    }
}
