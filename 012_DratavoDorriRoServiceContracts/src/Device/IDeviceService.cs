using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Device;

/// <summary>
/// The device service's devices, as other services read them.
/// </summary>
[ServiceClient("device")]
[RoutePrefix("")]
public interface IDeviceService : IBasicConnection
{
    [HttpGet]
    [Route("{deviceId}")]
    Task<DeviceModel> GetDevice(string deviceId);

    [HttpGet]
    [Route("{deviceId}")]
    Task<DeviceModel> GetDevice(string deviceId, bool isForRc, bool isAssumedRole);

    [HttpGet]
    [Route("")]
    Task<IEnumerable<DeviceModel>> GetDevices(
        IEnumerable<string> deviceIds = null,
        int? mcConnectionId = null,
        IEnumerable<string> mcDeviceIds = null,
        string searchText = null,
        IEnumerable<string> connectionIds = null,
        IEnumerable<string> excludeIds = null,
        string order = null,
        int? skip = null,
        int? take = null);
}
