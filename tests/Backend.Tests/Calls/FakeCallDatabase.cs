using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Backend.Tests.Calls;

/// <summary>Call and CallParticipant tables in memory, in place of the Call_* procedures.</summary>
public class FakeCallDatabase : ICallDataProvider, ICallParticipantDataProvider
{
    public Dictionary<Guid, CallData> Calls { get; } = new();
    public List<CallParticipantDataExt> Participants { get; } = new();
    public List<Guid> Archived { get; } = new();

    /// <summary>The signalling connections the procedures join: connection id to user and server.</summary>
    public Dictionary<Guid, (Guid UserId, string Server)> Connections { get; } = new();

    public Task<int> InsertAsync(CallData value, CancellationToken cancellationToken = default)
    {
        Calls[value.Id] = value;
        return Task.FromResult(1);
    }

    public Task<bool> UpdateAsync(CallData value, CancellationToken cancellationToken = default)
    {
        Calls[value.Id] = value;
        return Task.FromResult(true);
    }

    public Task<int> SetStatusByRoomIdAsync(Guid roomId, int status, CancellationToken cancellationToken = default)
    {
        var calls = Calls.Values.Where(c => c.RoomId == roomId).ToList();
        calls.ForEach(c => c.Status = status);
        return Task.FromResult(calls.Count);
    }

    public Task<IEnumerable<CallData>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default) =>
        Task.FromResult<IEnumerable<CallData>>(Calls.TryGetValue(id, out var call) ? [call] : []);

    public Task<IEnumerable<CallData>> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken = default) =>
        Task.FromResult<IEnumerable<CallData>>(Calls.Values.Where(c => c.RoomId == roomId).ToList());

    public Task MoveToArchiveAsync(Guid id, CancellationToken cancellationToken = default)
    {
        Archived.Add(id);
        Calls.Remove(id);
        return Task.CompletedTask;
    }

    public Task<int> InsertAsync(CallParticipantData value, CancellationToken cancellationToken = default)
    {
        var (userId, server) = Connections[value.ConnectionId];
        Participants.Add(new CallParticipantDataExt
        {
            CallId = value.CallId, ConnectionId = value.ConnectionId, ParticipantId = userId, Server = server, JoinTime = DateTime.UtcNow
        });
        return Task.FromResult(1);
    }

    public Task<IEnumerable<CallParticipantDataExt>> GetCallParticipantsAsync(Guid callId, CancellationToken cancellationToken = default) =>
        Task.FromResult<IEnumerable<CallParticipantDataExt>>(Participants.Where(p => p.CallId == callId).ToList());

    public Task<int> DeleteAsync(Guid callId, IEnumerable<Guid> userIds, CancellationToken cancellationToken = default) =>
        Task.FromResult(Participants.RemoveAll(p => p.CallId == callId && userIds.Contains(p.ConnectionId)));

    public Task<IEnumerable<CallData>> GetCallsByConnectionId(Guid connectionId, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<int> DeleteAsync(Guid id, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<IEnumerable<CallData>> GetAllAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<int> UpdateAsync(CallParticipantData value, CallParticipantDataColumns ignoreColumns, CancellationToken cancellationToken = default) => throw new NotSupportedException();
}
