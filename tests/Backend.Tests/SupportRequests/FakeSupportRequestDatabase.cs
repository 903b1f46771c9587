using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

namespace Backend.Tests.SupportRequests;

/// <summary>SupportRequest and SupportQueue tables in memory, in place of the SupportRequest_*/SupportQueue_* procedures.</summary>
public class FakeSupportRequestDatabase : ISupportRequestDataProvider, ISupportQueueDataProvider
{
    public Dictionary<int, SupportRequestData> Requests { get; } = new();
    public List<SupportQueueData> Queues { get; } = new();

    /// <summary>New requests older than this are timed out.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromHours(1);

    public SupportRequestData Add(int queueId, string devId, SupportRequestStatus status = SupportRequestStatus.New, Guid? techId = null)
    {
        var id = Requests.Count + 1;
        return Requests[id] = new SupportRequestData
        {
            Id = id, PubId = $"SR-{id}", QueueId = queueId, DevId = devId, Status = status, TechId = techId, CreationTime = DateTime.UtcNow
        };
    }

    public Task<(int, SupportRequestData)> SubmitAsync(SupportRequestType supportRequestType, int queueId, string devId, string extras, CancellationToken cancellationToken)
    {
        var request = Add(queueId, devId);
        request.Type = supportRequestType;
        request.Extras = extras;
        return Task.FromResult((0, request));
    }

    public Task<SupportRequestData> CancelAsync(int id, CancellationToken cancellationToken) => Task.FromResult(Close(id, SupportRequestStatus.New));

    public Task<SupportRequestData> ResolveAsync(int id, CancellationToken cancellationToken) => Task.FromResult(Close(id, SupportRequestStatus.InProgress));

    public Task<bool> CloseUnResolvedAsync(int id, CancellationToken cancellationToken) => Task.FromResult(Close(id, SupportRequestStatus.InProgress) != null);

    private SupportRequestData Close(int id, SupportRequestStatus from)
    {
        if (!Requests.TryGetValue(id, out var request) || request.Status != from) return null;
        request.Status = SupportRequestStatus.Closed;
        request.EndTime = DateTime.UtcNow;
        return request;
    }

    /// <summary>Only a new request can be taken.</summary>
    public Task<(bool, SupportRequestData)> AssignAsync(int id, Guid techId, Guid roomId, CancellationToken cancellationToken)
    {
        Requests.TryGetValue(id, out var request);
        if (request?.Status != SupportRequestStatus.New) return Task.FromResult((false, request));
        request.Status = SupportRequestStatus.InProgress;
        request.TechId = techId;
        request.RoomId = roomId;
        return Task.FromResult((true, request));
    }

    public Task<SupportRequestData> AutoAssignAsync(IList<Guid> techIds, int id, CancellationToken cancellationToken)
    {
        var request = Requests[id];
        request.TechId = techIds.First();
        request.AutoAssignmentTime = DateTime.UtcNow;
        return Task.FromResult(request);
    }

    public Task<bool> UnAutoAssignAsync(int id, CancellationToken cancellationToken)
    {
        Requests[id].TechId = null;
        return Task.FromResult(true);
    }

    public Task<IList<int>> GetTimedOutAsync(int? numMax, CancellationToken cancellationToken) =>
        Task.FromResult<IList<int>>(Requests.Values.Where(r => r.Status == SupportRequestStatus.New && r.CreationTime < DateTime.UtcNow - Timeout)
            .Select(r => r.Id).Take(numMax ?? int.MaxValue).ToList());

    private IEnumerable<SupportRequestData> InQueues(IList<int> queues) => Requests.Values.Where(r => queues.Contains(r.QueueId));

    public Task<IList<SupportRequestData>> GetFilteredAsync(IList<int> queues, int take, int skip, SupportRequestStatus? status, string filter, SupportRequestSortingNames? sortBy, bool desc, CancellationToken cancellationToken) =>
        Task.FromResult<IList<SupportRequestData>>(InQueues(queues).Where(r => status == null || r.Status == status).Skip(skip).Take(take).ToList());

    public Task<int[]> GetStatByStatusAsync(IList<int> queues, string filter, CancellationToken cancellationToken) =>
        Task.FromResult(Enumerable.Range(0, 3).Select(s => InQueues(queues).Count(r => (int)r.Status == s)).ToArray());

    public Task<List<SupportQueueData>> GetAllAsync(CancellationToken cancellationToken = default) => Task.FromResult(Queues.ToList());
    public Task<List<SupportQueueData>> GetAsync(IEnumerable<int> ids, CancellationToken cancellationToken = default) => Task.FromResult(Queues.Where(q => ids.Contains(q.Id)).ToList());
    public Task<SupportQueueData> GetAsync(int id, CancellationToken cancellationToken = default) => Task.FromResult(Queues.SingleOrDefault(q => q.Id == id));

    public Task<IList<SupportRequestData>> CloseAllNewAsync(int? queueId, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<SupportRequestData> GetByIdAsync(int id, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<SupportRequestData> ResolveAndGetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IEnumerable<SupportRequestData>> GetActiveSupportRequestsByRoomIdsAsync(IEnumerable<Guid> roomIds, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IList<SupportRequestData>> GetByDeviceIdAsync(string devId, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IList<SupportRequestData>> GetByTechnicianIdAsync(Guid techId, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task GetFilteredAsync(Func<SupportRequestData, Task> action, IList<int> queues, SupportRequestStatus? status, string filter, SupportRequestSortingNames? sortBy, bool desc, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<int[]> GetStatByTypeAsync(IList<int> queues, string filter, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<Dictionary<int, SupportQueueChartData>> GetStatByQueueAsync(IList<int> queues, string filter, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<(int, int)> GetAverageTimeAsync(IList<int> queues, string filter, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task AnonymizeUsersAsync(IList<string> devIds, IList<Guid> techIds, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<SupportRequestData> TryAutoAssignNextAsync(int queueId, IList<Guid> techIds, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<(SupportRequestData, Guid?)> ReAutoAssignAsync(IList<Guid> techIds, int id, Guid? techId, DateTime? autoAssignmentTime, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<SupportQueueData> GetExtendedAsync(int id, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<SupportQueueData> AddOrUpdateAsync(SupportQueueData data, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<SupportQueueData> EnableOrDisableAsync(int id, bool enabled, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<bool> DeleteAsync(int id, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<List<Guid>> UpdateSupportChannel(int id, int supportChannel, CancellationToken cancellationToken = default) => throw new NotSupportedException();
}
