/*
 * Implements IXSightDeviceService by forwarding GetDevice to the injected device provider.
 */
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device.RestApi.Providers;

namespace Dratavo.DorriRo.Service.Device.RestApi.Services
{
    public class DorriRoDeviceService : IXSightDeviceService
    {
        private readonly IDeviceProvider _deviceProvider;

        public DorriRoDeviceService(IDeviceProvider deviceProvider)
        {
            _deviceProvider = deviceProvider;
        }

        /// <summary>
        /// Passes null as the provider's second argument and forwards the rest unchanged. By
        /// default the call is not for RC and carries no assume-role token.
        /// </summary>
        public Task<DeviceModel> GetDevice(string deviceId, bool isForRc = false, string assumeRoleTokenId = null)
            => _deviceProvider.GetDeviceAsync(deviceId, null, isForRc, assumeRoleTokenId);
    }
}
