/*
 * Extends IFindDeviceXdsService with registering a connection under a current host id and
 * broadcasting a payload string asynchronously.
 */
using System.Threading.Tasks;
using Dratavo.Comm.Protocol;
using Landanix.Contracts;

namespace Ida.Server.Services.FindDevice
{
    public interface IFindDeviceXdsServiceWrapper : IFindDeviceXdsService
    {
        void Register(ICommConnection connection, int currentHostId);

        public Task BroadcastToXdsAsync(string findDevicePayload);
    }
}
