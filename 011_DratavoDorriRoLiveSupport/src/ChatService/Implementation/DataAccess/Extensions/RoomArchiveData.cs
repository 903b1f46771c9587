namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;

public class RoomArchiveData
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public int RoomType { get; set; }
    public Guid? OwnerId { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime DeletionTime { get; set; }
}

public class RoomArchiveDataExtended
{
    public RoomArchiveData Room { get; set; } = null!;
    public List<RoomParticipantArchiveData> Participants { get; set; } = null!;
    public List<RoomParticipantArchiveData> ParticipantsAll { get; set; } = null!;
    public string? SrPubId { get; set; } = null;
    public string? SrQueueName { get; set; }
}
