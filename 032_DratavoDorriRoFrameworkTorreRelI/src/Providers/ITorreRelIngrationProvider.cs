/*
 * Contract for reading and writing whether the integration is switched on and what its sync state
 * is; every member returns a Task.
 */
using Dratavo.DorriRo.Framework.TorreRel.Implementation.Model;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.TorreRel.Implementation.Providers
{
    internal interface ITorreRelIngrationProvider
    {
        Task<bool> IsTorreRelIntegrationEnabled();
        Task SetEnabled(bool enabled);
        Task<TorreRelSyncState> GetSyncState();
        Task SetSyncState(TorreRelSyncState syncState);
    }
}
