/*
 * Keeps one IPC connection per XTSocket source, keyed by the topics' source identifier, and brings
 * those connections in line with the topics in the live-view data store. AddOrRemoveSocket groups
 * the topics by source, connects missing sources through Connect, and then disconnects sources
 * that are no longer listed. It runs on every shared-topic options change and whenever GetXtSock
 * finds no live connection. Three concurrent maps share the source key: open connections,
 * registered event keys, and the last connection error, which GetXtSError reports.
 */
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Errors;
using Application.Features.LiveView.Monitors.CustomMonitors;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.XTSocket;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;

using System.Collections.Concurrent;

namespace Application.Services;

public class XtSockService : IXtSockService
{
    private readonly ILiveViewDataStore _dataStore;
    private readonly ILogger<IXtSockService> _logger;
    private readonly IXtSocket _xts;
    private readonly XtSocketEventListener _xtSockEventMonitor;
    private readonly ConcurrentDictionary<string, Ipc> _xtsMap = [];
    /// <summary>
    /// The event keys registered per source; each HashSet is changed only under a lock on itself,
    /// because HashSet is not thread-safe.
    /// </summary>
    private readonly ConcurrentDictionary<string, HashSet<string>> _events = [];
    private readonly ConcurrentDictionary<string, LiveViewError> _xtsError = [];

    public XtSockService(
        ILogger<IXtSockService> logger,
        IOptionsMonitor<Core.Options.ServerConfigs.SharedTopicConfig> sharedOptions,
        IXtSocket xts,
        ILiveViewDataStore datastore,
        XtSocketEventListener xtEventMonitor)
    {
        _xts = xts;
        _logger = logger;
        _dataStore = datastore;
        _xtSockEventMonitor = xtEventMonitor;

        // Syncs connections again whenever the shared topic config changes; a discovery timeout is
        // logged here rather than passed on.
        sharedOptions.OnChange(async (_) =>
        {
            try
            {
                await AddOrRemoveSocket();
            }
            catch (OperationCanceledException)
            {
                _logger.LogError("Socket discovery timed out while applying options change!");
            }
        });
    }

    public async Task<List<Socket>> DiscoverSockets()
    {
        return await _xts.DiscoverAsync(null, null, CancellationToken.None);
    }

    public async Task AddOrRemoveSocket()
    {
        var topics = _dataStore.GetXtsTopics();
        // Every topic in a group has the same source identifier, so the first item's identifier is
        // the group key.
        var topicsMap = topics.GroupBy(it => it.XtsSourceIdentifier).ToDictionary(x => x.First().XtsSourceIdentifier, x => x.ToList());

        await Connect(topicsMap);

        // Except is lazy, so it is evaluated inside RemoveSocket, after Connect has added any new
        // keys.
        var toDisconnect = _xtsMap.Keys.Except(topicsMap.Keys);
        RemoveSocket(toDisconnect);
    }

    public async Task Connect(Dictionary<string, List<TopicIdentifier>> topicDict)
    {
        // Discovery is limited to two seconds; on timeout the cancellation exception leaves
        // Connect and reaches the caller.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(2));
        var sockets = await _xts.DiscoverAsync(null, null, cts.Token);

        // When nothing is discovered, no connection is made and no error is recorded.
        if (sockets.Count == 0)
        {
            return;
        }

        foreach (var topicsKvp in topicDict)
        {
            // The first topic's ProgramId and Sign stand for the whole source group.
            var topic = topicsKvp.Value[0];
            if (_xtsMap.ContainsKey(topicsKvp.Key))
            {
                AddListener(topicsKvp.Value, _xtSockEventMonitor);
                continue;
            }

            // A source whose program was not discovered is skipped without recording an error.
            if (sockets.Any(x => x.ProgramId == topic.ProgramId))
            {
                Ipc? xts = null;
                using var connectTimeout = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                try
                {
                    xts = await _xts.ConnectAsync(topic.ProgramId, topic.Sign, connectTimeout.Token);
                    if (xts is null)
                    {
                        continue;
                    }

                    _xtsMap[topicsKvp.Key] = xts;
                    // A successful connection clears any earlier error for this source.
                    _xtsError.TryRemove(topicsKvp.Key, out var _);

                    AddListener(topicsKvp.Value, _xtSockEventMonitor);
                }
                catch (OperationCanceledException)
                {
                    _logger.LogError("Connection attempt to {ProgramId} timed out!", topic.ProgramId);
                    // TryAdd keeps the first error recorded, so a later different failure does not
                    // replace it.
                    _xtsError.TryAdd(topicsKvp.Key, LiveViewErrors.SockConnFailed);
                }
                catch (Dratavo.XTSocket.Error.Authentication.SignatureMismatchException)
                {
                    _logger.LogError("Signature of {ProgramId} is mismatched!", topic.ProgramId);
                    _xtsError.TryAdd(topicsKvp.Key, LiveViewErrors.SignatureMisMatch);
                }
            }
        }
    }

    private void AddListener(List<TopicIdentifier> topics, XTSockListener listner)
    {
        var id = topics[0].XtsSourceIdentifier;
        // Only keys of Event-type topics are registered with the listener.
        var events = topics.FindAll(it => it.DataType == DataTypeKind.Event).Select(it => it.Key).ToList() ?? [];
        if (_events.TryGetValue(id, out var existing))
        {
            lock (existing)
            {
                existing.UnionWith([.. events]);
            }
        }
        else
        {
            _events.TryAdd(id, [.. events]);
        }

        // This needs the source to be present in _xtsMap already; both callers call it only after
        // finding or adding the connection.
        _xtsMap[topics[0].XtsSourceIdentifier].RegisterXtsListener(listner, events);
    }

    /// <summary>
    /// Returns a cached connection if it is still connected. Otherwise it drops the stale entry,
    /// syncs all sources again, and returns whatever is now mapped, or null.
    /// </summary>
    public async Task<Ipc?> GetXtSock(TopicIdentifier identifier)
    {
        if (_xtsMap.TryGetValue(identifier.XtsSourceIdentifier, out var xtsock))
        {
            if (xtsock.IsConnected())
            {
                return xtsock;
            }
            else
            {
                RemoveSocket([identifier.XtsSourceIdentifier]);
            }
        }

        await AddOrRemoveSocket();

        _xtsMap.TryGetValue(identifier.XtsSourceIdentifier, out var result);
        return result;
    }

    /// <summary>
    /// Unknown keys are ignored; event registrations are dropped along with the connection, but
    /// recorded errors remain.
    /// </summary>
    public void RemoveSocket(IEnumerable<string> keyIdentifiers)
    {
        foreach (var key in keyIdentifiers)
        {
            if (_xtsMap.TryGetValue(key, out var xtSocket))
            {
                xtSocket?.Disconnect();
                _xtsMap.TryRemove(key, out var _);
                _events.TryRemove(key, out var _);
            }
        }
    }

    public LiveViewError GetXtSError(TopicIdentifier topic)
    {
        if (_xtsError.TryGetValue(topic.XtsSourceIdentifier, out var err))
        {
            return err;
        }
        
        // With no recorded error, the result falls back to SockConnFailed.
        return LiveViewErrors.SockConnFailed;
    }
}
