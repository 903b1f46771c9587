using System.Security.Principal;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl
{
    /// <summary>
    /// Factory for creating REST API clients for connecting to the MobiControl instance.
    /// </summary>
    public interface IMobiControlLiveViewClientFactory
    {
        /// <summary>
        /// Creates a REST API client for the specified identity.
        /// </summary>
        /// <param name="mcInstanceId">The MobiControl instance ID.</param>
        /// <param name="identity">The identity to use.</param>
        Task<IMobiControlLiveViewClient> CreateClient(int mcInstanceId, IIdentity identity);
    }
}
