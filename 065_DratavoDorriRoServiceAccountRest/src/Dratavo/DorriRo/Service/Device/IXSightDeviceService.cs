using System.Threading.Tasks;
using Dratavo.DorriRo.Service.Contracts.Device;

namespace Dratavo.DorriRo.Service.Device
{
    /// <summary>
    /// Looks up a device of the device server for this service's callers.
    /// </summary>
    public interface IXSightDeviceService
    {
        Task<DeviceModel> GetDevice(string deviceId, bool isForRc = false, string assumeRoleTokenId = null);
    }
}
