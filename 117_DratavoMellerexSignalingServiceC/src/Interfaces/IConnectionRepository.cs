using System.Collections.Concurrent;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface IConnectionRepository
{
    /// <summary>
    /// it returns a copy of <see cref="ConcurrentDictionary{TKey,TValue}"/> that it holds all connections by connection id as key
    /// </summary>
    /// <returns></returns>
    ConcurrentDictionary<Guid, ISignalingConnection> GetAllConnectionsByConnectionId();

    /// <summary>
    /// it returns a copy of <see cref="ConcurrentDictionary{TKey,TValue}"/> that it holds all connections by participants as key
    /// </summary>
    /// <returns></returns>
    ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, ISignalingConnection>> GetAllConnectionsByParticipants();

    /// <summary>
    /// it returns all connections that has not been received a message for a specific amount of time
    /// </summary>
    /// <returns></returns>
    IEnumerable<ISignalingConnection> GetInactiveConnections();

    /// <summary>
    /// it removes the specific connection by connection id
    /// </summary>
    /// <param name="connectionToBeRemoved"></param>
    /// <returns></returns>
    bool RemoveConnectionByConnectionId(KeyValuePair<Guid, ISignalingConnection> connectionToBeRemoved);

    /// <summary>
    /// it removes a participant's entry while it holds no connection
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    bool RemoveConnectionByParticipantId(Guid userId);

    /// <summary>
    /// it returns all connectionsatteched to a participant
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="connections"></param>
    /// <returns></returns>
    bool GetConnectionByParticipantId(Guid userId, out ConcurrentDictionary<Guid, ISignalingConnection> connections);

    /// <summary>
    /// it returns a connection by connection id
    /// </summary>
    /// <param name="connectionId"></param>
    /// <param name="connection"></param>
    /// <returns></returns>
    bool GetConnectionByConnectionId(Guid connectionId, out ISignalingConnection? connection);

    /// <summary>
    /// it adds a connection by a participant id
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="newConnection"></param>
    /// <param name="connection"></param>
    void AddOrUpdateConnectionByParticipantId(Guid userId,ConcurrentDictionary<Guid, ISignalingConnection> newConnection, ISignalingConnection connection);

    /// <summary>
    /// it adds a connection by connection id
    /// </summary>
    /// <param name="newConnection"></param>
    void AddOrUpdateConnectionByConnectionId(ISignalingConnection newConnection, out ISignalingConnection? oldConnection);
}
