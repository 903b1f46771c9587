using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Device;

/// <summary>
/// The device service's family and group reads, sent over the connection of an <see cref="IDeviceService"/> client.
/// </summary>
public static class DeviceServiceExtensions
{
    public static Task<IEnumerable<DeviceModel>> GetDevicesByFamily(this IDeviceService service, IEnumerable<string> families, int? mcConnectionId = null, int? skip = null, int? take = null)
        => Client(service).GetDevicesByFamily(families, mcConnectionId, skip, take);

    public static Task<IEnumerable<DeviceGroupModel>> GetDeviceGroups(this IDeviceService service, string parentPath = null, string referenceId = null, int? mcConnectionId = null)
        => Client(service).GetDeviceGroups(parentPath, referenceId, mcConnectionId);

    private static IDeviceGroupsService Client(IDeviceService service)
    {
        var client = DispatchProxy.Create<IDeviceGroupsService, ServiceClientProxy>();
        typeof(ServiceClientProxy).GetProperty("Connection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, service.Connection);
        return client;
    }
}

/// <summary>
/// The device service's routes for devices by family and for device groups.
/// </summary>
[ServiceClient("device")]
[RoutePrefix("")]
public interface IDeviceGroupsService : IBasicConnection
{
    [HttpGet]
    [Route("family")]
    Task<IEnumerable<DeviceModel>> GetDevicesByFamily(IEnumerable<string> families, int? mcConnectionId = null, int? skip = null, int? take = null);

    [HttpGet]
    [Route("deviceGroups")]
    Task<IEnumerable<DeviceGroupModel>> GetDeviceGroups(string parentPath = null, string referenceId = null, int? mcConnectionId = null);
}
