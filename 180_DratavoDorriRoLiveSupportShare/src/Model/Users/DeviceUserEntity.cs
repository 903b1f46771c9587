/*
 * Device subtype of the common user entity that adds hardware and OS details; its Type always
 * reads Device.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Users;

public class DeviceUserEntity : CommonUserEntity
{
    public int? FamilyId { get; set; }

    public string Family { get; set; }

    public string Kind { get; set; }

    public string OsVersion { get; set; }

    /// <summary>
    /// This is a getter-only override, so a value set through the base setter is stored but never
    /// returned.
    /// </summary>
    public override ParticipantType Type { get => ParticipantType.Device; }

    public bool? IsAgentOnline { get; set; }

    public string Manufacturer { get; set; }

    public string Model { get; set; }

    public int? McConnectionId { get; set; }

    public string Path { get; set; }
}
