/*
 * Declares a single asynchronous method that processes one live-view message.
 */
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    interface ILiveViewMessageHandler
    {
        Task Process(LiveViewMessage message);
    }
}
