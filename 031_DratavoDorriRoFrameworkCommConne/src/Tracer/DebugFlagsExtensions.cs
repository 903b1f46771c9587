using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.Framework.CommConnections.Common.Tracer
{
    public static class DebugFlagsExtensions
    {
        /// <summary>
        /// Flag bits 20 and 21 (0x100000 and 0x200000), added to the protocol's flags.
        /// </summary>
        public const CommDebugMsg.DebugFlags WsInbound = (CommDebugMsg.DebugFlags) 1048576; ///< @brief Traces WebSocket inbound messages
        public const CommDebugMsg.DebugFlags WsOutbound = (CommDebugMsg.DebugFlags) 2097152; ///< @brief Traces WebSocket outbound messages
    }
}
