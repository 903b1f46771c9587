/*
 * Holds one live-view session: its ids and name, a string-to-int device map that starts empty and
 * cannot be replaced, and a status that starts as Closed.
 */
using System.Collections.Generic;
using Dratavo.Comm.Protocol;

namespace Dratavo.Insight.DeviceAnalysis.Core.Models;

public sealed class LiveViewSession
{
    public string SessionId { get; set; }
    public string SessionName { get; set; }
    public int SavedSessionId { get; set; } 
    public IDictionary<string, int> Devices { get; } = new Dictionary<string, int>();
    public SessionStatus Status { get; set; } = SessionStatus.Closed;
    public ICommConnection WebSocket { get; }

    public enum SessionStatus
    {
        Closed,
        Active,
        Paused
    }
}
