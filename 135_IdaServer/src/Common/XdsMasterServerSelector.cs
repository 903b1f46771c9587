/*
 * Keeps a process-wide, lock-guarded registry of known master-server connections keyed by tick,
 * and reports the lowest tick, or null when none are known.
 */
using Dratavo.Comm;
using System.Collections.Generic;
using System.Linq;

namespace Ida.Server.Common;

internal static class XdsMasterServerSelector
{
    private static readonly object _lock = new object();
    // sorted by oldest tick
    private static readonly SortedList<uint, IConnection> _knownXdsMasterServers = new();

    public static void AddServer(IConnection connection, uint serverTick)
    {
        lock (_lock)
        {
            // SortedList.Add throws ArgumentException when the tick is already present, so two
            // servers cannot share a tick.
            _knownXdsMasterServers.Add(serverTick, connection);
        }
    }

    public static void RemoveServer(IConnection connection)
    {
        lock (_lock)
        {
            // Searches the values linearly and removes only the first match; an unknown connection
            // is ignored.
            var index = _knownXdsMasterServers.IndexOfValue(connection);

            if (index < 0)
            {
                return;
            }

            _knownXdsMasterServers.RemoveAt(index);
        }
    }

    public static void ResetServers()
    {
        lock (_lock)
        {
            _knownXdsMasterServers.Clear();
        }
    }

    public static uint? GetXdsMasterServerTick()
    {
        lock (_lock)
        {
            // Keys are kept in ascending order, so First yields the smallest tick; for example,
            // ticks 40 and 12 give 12.
            return _knownXdsMasterServers.Any() 
                ? _knownXdsMasterServers.First().Key 
                : null;
        }
    }
}
