/*
 * Declares storage for live connections under two indexes. One is a dictionary keyed by connection
 * Guid. The other is keyed by participant Guid, and each value is a nested dictionary of that
 * participant's connections, also keyed by Guid. Lookups return a bool and pass the match through
 * an out parameter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces
{
    public interface IConnectionRepository
    {
        ConcurrentDictionary<Guid, ISignalingConnection> GetAllConnectionsByConnectionId();
        ConcurrentDictionary<Guid, ConcurrentDictionary<Guid, ISignalingConnection>> GetAllConnectionsByParticipants();
        IEnumerable<ISignalingConnection> GetInactiveConnections();

        /// <summary>
        /// Takes the whole key and value pair rather than only the Guid key.
        /// </summary>
        bool RemoveConnectionByConnectionId(KeyValuePair<Guid, ISignalingConnection> connectionToBeRemoved);
        bool RemoveConnectionByParticipantId(Guid userId);
        bool GetConnectionByParticipantId(Guid userId, out ConcurrentDictionary<Guid, ISignalingConnection> connections);
        bool GetConnectionByConnectionId(Guid connectionId, out ISignalingConnection connection);
        /// <summary>
        /// Takes both the participant's connection dictionary and the single connection in one
        /// call.
        /// </summary>
        void AddOrUpdateConnectionByParticipantId(Guid userId, ConcurrentDictionary<Guid, ISignalingConnection> newConnection, ISignalingConnection connection);
        void AddOrUpdateConnectionByConnectionId(ISignalingConnection newConnection, out ISignalingConnection oldConnection);
    }
}
