/*
 * Describes one live-view session: its identifiers and name, a status of Closed, Active or Paused,
 * a read-only connection property, and a string-to-int device map that starts empty for every
 * instance.
 */
using System.Collections.Generic;

using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Models
{
    public sealed class LiveViewSession
    {
        public string SessionId { get; set; }

        public string SessionName { get; set; }

        public int SavedSessionId { get; set; }

        public SessionStatus Status { get; set; }

        public ICommConnection WebSocket { get; }

        public IDictionary<string, int> Devices { get; } = new Dictionary<string, int>();

        public enum SessionStatus
        {
            Closed = 0,
            Active = 1,
            Paused = 2
        }
    }
}
