/*
 * Immutable pair of a device id and its DeviceSource, both set once by the constructor and
 * read-only after that.
 */
namespace Dratavo.DorriRo.Service.Device.RestApi.Models
{
  internal sealed partial class DeviceInfo
  {
    public string DeviceId { get; }
    public DeviceSource DeviceSource { get; }

    public DeviceInfo(string deviceId, DeviceSource deviceSource)
    {
      DeviceId = deviceId;
      DeviceSource = deviceSource;
    }
  }
} 
