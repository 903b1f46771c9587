/*
 * Implements the signaling message service by passing each send call unchanged to the injected
 * connection manager, which does the delivery. The class keeps no state of its own.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation;

using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

/// <inheritdoc />
public class SignalingMessageService : ISignalingMessageService
{
    private readonly IConnectionManager _connectionManager;

    /// <summary>
    ///     Constructor
    /// </summary>
    public SignalingMessageService(IConnectionManager connectionManager)
    {
        _connectionManager = connectionManager;
    }

    /// <inheritdoc />
    public async Task SendEventToPeersAsyncByUserId<T>(string messageType, IEnumerable<Guid> userIds, T body = null)
        where T : RequestBody
    {
        // The user id list is passed through as given. Body defaults to null, which the class
        // constraint on T allows. Awaiting the call lets failures reach the caller.
        await _connectionManager.SendEventToPeersAsyncByUserId(messageType, userIds, body);
    }

    /// <inheritdoc />
    public async Task SendEventToPeersAsync<T>(string messageType, T body = null) where T : RequestBody
    {
        // Same forwarding with no user list.
        await _connectionManager.SendEventToPeersAsync(messageType, body);
    }
}
