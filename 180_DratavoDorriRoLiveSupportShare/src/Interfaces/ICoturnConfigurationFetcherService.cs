/*
 * Contract for fetching ICE server configurations asynchronously. When callers omit forceUpdate,
 * it is true.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface ICoturnConfigurationFetcherService
    {
        Task<List<IceServerConfiguration>> FetchIceServersConfigurationFromDratavoServiceLock(bool forceUpdate = true);
    }
}
