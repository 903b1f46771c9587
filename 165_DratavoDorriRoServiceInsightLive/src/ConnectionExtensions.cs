using System.Text;
using Dratavo.Comm;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    /// <summary>
    /// Sends live-view text and messages over a Comm link as UTF-8 JSON frames.
    /// </summary>
    internal static class ConnectionExtensions
    {
        public static void Send(this IConnection connection, string payload)
        {
            connection.Send(Encoding.UTF8.GetBytes(payload));
        }

        public static void Send(this IConnection connection, LiveViewMessage message)
        {
            connection.Send(message.ToJson());
        }
    }
}
