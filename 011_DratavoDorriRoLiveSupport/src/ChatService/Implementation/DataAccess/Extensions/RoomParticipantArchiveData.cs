namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;

public class RoomParticipantArchiveData
{
    public Guid ParticipantId { get; set; }
    public string? ExternalId { get; set; }
    public string? DisplayName { get; set; }
}
