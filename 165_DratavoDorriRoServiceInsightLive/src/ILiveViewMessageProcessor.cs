/*
 * Declares a message processor that reports the message type it handles and processes one
 * live-view message asynchronously.
 */
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    interface ILiveViewMessageProcessor
    {
        string MessageType { get; }

        Task Process(LiveViewMessage message);
    }
}
