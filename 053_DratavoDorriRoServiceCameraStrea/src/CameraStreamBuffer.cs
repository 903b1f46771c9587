/*
 * Buffers MP4 containers per XVA component and stream until a consumer collects them, with a
 * per-key block so each batch is handed out only once. Add appends to the pending list for the
 * key, and drops whatever is queued there when a container with the default encoding arrives.
 * GetFreeItemsAndBlock hands over and removes each pending list whose key is not blocked, then
 * marks that key blocked. Containers added afterwards start a fresh list under the same key.
 * Callers must call Unblock when they finish a batch, or that key is never yielded again.
 */
using System.Collections.Concurrent;
using System.Reflection;
using log4net;
using log4net.Core;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Models;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.Service.CameraStreaming;

public interface ICameraStreamBuffer
{
    void Add(StreamContainer streamContainer);
    IEnumerable<(Guid XvaComponentId, int StreamId, List<Mp4Container> Items)> GetFreeItemsAndBlock();
    void Unblock(Guid xvaComponentId, int streamId);
}

public class CameraStreamBuffer : ICameraStreamBuffer
{
    private readonly ConcurrentDictionary<Key, bool> _blockingKeys = new();
    private readonly Dictionary<Key, List<Mp4Container>> _pendingContainers = new();
    private static readonly ILog Logger = LogManager.GetLogger(typeof(CameraStreamBuffer));

    #region Key Record

    /// <summary>
    /// Record value equality lets two keys built from the same id pair find the same dictionary
    /// entry.
    /// </summary>
    private sealed record Key(Guid XvaComponentId, int StreamId);

    #endregion

    public void Add(StreamContainer streamContainer)
    {
        if (streamContainer == null) return;
        Key key = new Key(streamContainer.XvaId, streamContainer.StreamId);
        if (!_pendingContainers.TryGetValue(key, out List<Mp4Container>? containers))
        {
            containers = new List<Mp4Container>();
            _pendingContainers[key] = containers;
        }

        // Example: with [A, B] pending, a default-encoded C leaves [C]. With nothing pending, C is
        // simply appended.
        if (containers.Count > 0
            && streamContainer.Container.Encoding == VideoFrameEncoding.defaultEncoding)
        {
            if (Logger.IsTraceEnabled())
            {
                Logger.Logger.Log(MethodBase.GetCurrentMethod()?.DeclaringType, Level.Trace,
                    $"Skipped containers {containers.Count} for XVA {key.XvaComponentId} stream XVA#{key.StreamId}", null);
            }

            containers.Clear();
        }

        containers.Add(streamContainer.Container);
    }

    /// <summary>
    /// Runs lazily: keys are blocked and their lists removed only as the caller enumerates, so
    /// stopping early leaves the remaining keys untouched.
    /// </summary>
    public IEnumerable<(Guid XvaComponentId, int StreamId, List<Mp4Container> Items)> GetFreeItemsAndBlock()
    {
        foreach (Key key in _pendingContainers.Keys)
        {
            if (_blockingKeys.TryAdd(key, true))
            {
                List<Mp4Container> items = _pendingContainers[key];
                _pendingContainers.Remove(key);
                yield return (key.XvaComponentId, key.StreamId, items);
            }
        }
    }

    public void Unblock(Guid xvaComponentId, int streamId)
    {
        _blockingKeys.TryRemove(new Key(xvaComponentId, streamId), out _);
    }
}
