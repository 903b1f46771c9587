/*
 * Implements ISignalingMessageService by passing every outgoing event straight to the injected
 * IConnectionManager and awaiting it, with no logic of its own.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

public class SignalingMessageService : ISignalingMessageService
{
    private readonly IConnectionManager _connectionManager;

    public SignalingMessageService(IConnectionManager connectionManager)
    {
        _connectionManager = connectionManager;
    }

    /// <summary>
    /// Targets only the given user ids. The body defaults to null, which the RequestBody class
    /// constraint allows, and the connection manager decides how a null body or an empty id list is
    /// handled.
    /// </summary>
    public async Task SendEventToPeersAsyncByUserId<T>(
        string messageType,
        IEnumerable<Guid> userIds,
        T body = null)
        where T : RequestBody =>
        await _connectionManager.SendEventToPeersAsyncByUserId(messageType, userIds, body);

    /// <summary>
    /// Sends to peers with no user filter, and any exception from the manager reaches the caller
    /// through the awaited task.
    /// </summary>
    public async Task SendEventToPeersAsync<T>(string messageType, T body = null)
        where T : RequestBody =>
        await _connectionManager.SendEventToPeersAsync(messageType, body);
}
