using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Service.Contracts.Device;

namespace Dratavo.DorriRo.Service.Contracts.Snapshot;

[ServiceClient("ticket")]
[RoutePrefix("snapshots")]
public interface ISnapshotService : IBasicConnection
{
    [HttpPost]
    [Route("")]
    Task<SnapshotModel> CreateDeviceSnapshot([FromBody] DeviceModel device);
}
