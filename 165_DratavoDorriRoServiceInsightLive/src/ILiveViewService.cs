/*
 * Adds ApiQuery to the protocol handler contract. The controller's POST endpoint calls it with the
 * query, the caller, the optional waiting times, the offline flag and a key, and gets a string
 * back.
 */
using Dratavo.Comm;
using System.Threading.Tasks;
using System.Security.Principal;
using System.Collections.Generic;


namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public interface ILiveViewService : IProtocolHandler
    {
        Task<string> ApiQuery(
            string query,
            IPrincipal user,
            Dictionary<string, int>? waitingTimes = null,
            bool includeOffline = false,
            string? apiKey = null);
    }
}
