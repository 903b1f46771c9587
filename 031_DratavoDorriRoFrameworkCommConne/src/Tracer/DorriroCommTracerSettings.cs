/*
 * Holds one tracer configuration: the UTC auth window, the passcode, and the debug level for each
 * connection side.
 */
using System;

namespace Dratavo.DorriRo.Framework.CommConnections.Common.Tracer
{
    public sealed class DorriroCommTracerSettings
    {
        public DateTime ValidFromUtc { get; set; }

        public DateTime ValidToUtc { get; set; }

        public string Passcode { get; set; } = string.Empty;

        public CommDebugLevel LandanixDebugLevel { get; set; }

        public CommDebugLevel XdsDebugLevel { get; set; }
    }
}
