using System;
using System.Text;
using Dratavo.Comm.Protocol;
using Dratavo.Comm;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    /// <summary>
    /// Sends live-view text and messages over a Comm link as UTF-8 JSON frames.
    /// </summary>
    internal static class ConnectionExtensions
    {
        /// <summary>
        /// Traces each payload before it is sent; the live-view service sets it.
        /// </summary>
        public static Action<string, CommDebugMsg.DebugFlags, IConnection> TracerSendHook { get; set; }

        public static void Send(this IConnection connection, string payload)
        {
            TracerSendHook?.Invoke(payload, CommDebugMsg.DebugFlags.LvMsgHnd, connection);
            connection.Send(Encoding.UTF8.GetBytes(payload));
        }

        public static void SavedSessionIds(this IConnection connection, string payload)
        {
            connection.Send(payload);
        }

        public static void Send(this IConnection connection, LiveViewMessage message)
        {
            connection.Send(message.ToJson());
        }
    }
}
