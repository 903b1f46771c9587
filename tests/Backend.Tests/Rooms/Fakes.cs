using System.Reflection;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;

namespace Backend.Tests.Rooms;

/// <summary>
/// Stands in for any interface: records each call; an answer set by member name replies, otherwise
/// Task members complete with the default value and other members return the default.
/// </summary>
public class Fake<T> : DispatchProxy where T : class
{
    public T Object { get; private set; }
    public List<(string Method, object[] Args)> Calls { get; } = new();
    public Dictionary<string, Func<object[], object>> On { get; } = new();

    public static Fake<T> Create()
    {
        var proxy = Create<T, Fake<T>>();
        var fake = (Fake<T>)(object)proxy;
        fake.Object = proxy;
        return fake;
    }

    public List<object[]> CallsTo(string method)
    {
        lock (Calls)
        {
            return Calls.Where(c => c.Method == method).Select(c => c.Args).ToList();
        }
    }

    protected override object Invoke(MethodInfo method, object[] args)
    {
        lock (Calls)
        {
            Calls.Add((method.Name, args));
        }

        if (On.TryGetValue(method.Name, out var answer))
        {
            return answer(args);
        }

        var type = method.ReturnType;
        if (type == typeof(Task))
        {
            return Task.CompletedTask;
        }

        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result)
                .Invoke(null, [result.IsValueType ? Activator.CreateInstance(result) : null]);
        }

        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}

/// <summary>Room and RoomParticipant tables in memory, in place of the Room_* procedures.</summary>
public class FakeRoomDatabase : IRoomDataProvider, IRoomParticipantDataProvider
{
    public Dictionary<Guid, RoomData> Rooms { get; } = new();
    public List<RoomParticipantDataExt> Participants { get; } = new();
    public List<(Guid Id, bool MoveToArchive)> Deleted { get; } = new();

    public IEnumerable<Guid> ParticipantsOf(Guid roomId) => Participants.Where(p => p.RoomId == roomId).Select(p => p.ParticipantId);

    public Task<RoomData> InsertAsync(RoomData value, CancellationToken cancellationToken = default)
    {
        Rooms[value.Id] = value;
        return Task.FromResult(value);
    }

    public Task<IEnumerable<RoomData>> GetRoomByRoomId(Guid roomId, CancellationToken cancellationToken = default) =>
        Task.FromResult<IEnumerable<RoomData>>(Rooms.TryGetValue(roomId, out var room) ? [room] : []);

    public Task<bool> UpdateRoomOwner(Guid roomId, Guid userId, CancellationToken cancellationToken = default)
    {
        if (!Rooms.TryGetValue(roomId, out var room))
        {
            return Task.FromResult(false);
        }

        room.OwnerId = userId;
        return Task.FromResult(true);
    }

    /// <summary>The owner leaving or nobody staying ends the room.</summary>
    public Task<ParticipantRemovalCheckStatus> OnRemovingParticipants(Guid roomId, IList<Guid> participantsToRemove, CancellationToken cancellationToken = default)
    {
        var status = participantsToRemove.Contains(Rooms[roomId].OwnerId ?? Guid.Empty) ? ParticipantRemovalCheckStatus.OwnerRemoval
            : ParticipantsOf(roomId).Any(p => !participantsToRemove.Contains(p)) ? ParticipantRemovalCheckStatus.None
            : ParticipantRemovalCheckStatus.LackOfParticipants;
        return Task.FromResult(status);
    }

    public Task<int> DeleteWithRowCountAsync(Guid id, bool moveToArchive, CancellationToken cancellationToken = default)
    {
        Deleted.Add((id, moveToArchive));
        return Remove(id);
    }

    public Task<int> DeleteInactiveRoomAsync(Guid id, int timeout, CancellationToken cancellationToken = default) => Remove(id);

    private Task<int> Remove(Guid id)
    {
        Participants.RemoveAll(p => p.RoomId == id);
        return Task.FromResult(Rooms.Remove(id) ? 1 : 0);
    }

    public Task<int> UpdateRoomActivity(Guid roomId, DateTime activityTime, CancellationToken cancellationToken = default) => Task.FromResult(1);
    public Task UpdateRoomsActivity(IEnumerable<Guid> roomIds, CancellationToken cancellationToken) => Task.CompletedTask;

    public Task<int> InsertAsync(IEnumerable<RoomParticipantData> entities, CancellationToken cancellationToken = default)
    {
        var rows = entities.Select(e => new RoomParticipantDataExt { RoomId = e.RoomId, ParticipantId = e.ParticipantId, ParticipantType = 1 }).ToList();
        Participants.AddRange(rows);
        return Task.FromResult(rows.Count);
    }

    public Task<int> DeleteAsync(IEnumerable<RoomParticipantDataPk> entities, CancellationToken cancellationToken = default) =>
        Task.FromResult(entities.Sum(e => Participants.RemoveAll(p => p.RoomId == e.RoomId && p.ParticipantId == e.ParticipantId)));

    public Task<List<Guid>> GetByRoomIdAsync(Guid roomId, CancellationToken cancellationToken = default) => Task.FromResult(ParticipantsOf(roomId).ToList());

    public Task<IEnumerable<RoomParticipantDataExt>> GetParticipantsExtAsync(Guid roomId, CancellationToken cancellationToken = default) =>
        Task.FromResult<IEnumerable<RoomParticipantDataExt>>(Participants.Where(p => p.RoomId == roomId).ToList());

    public Task<DateTime?> GetNextInactiveAsync(int timeout, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IEnumerable<RoomData>> GetAllInactiveAsync(int timeout, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IEnumerable<RoomData>> GetByIdAsync(Guid id, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IEnumerable<RoomDataExt>> GetByParticipantId(Guid participantId, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IDictionary<Guid, IList<Guid>>> DeleteAllRoomsAsync(bool deleteAdhoc, bool deleteSupport, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<IEnumerable<Guid>> SearchUserRooms(Guid userId, string searchText, int roomType, int take = 10) => throw new NotSupportedException();
    public Task<List<Guid>> UpdateSupportChannel(int supportChannel, CancellationToken cancellationToken = default) => throw new NotSupportedException();
}
