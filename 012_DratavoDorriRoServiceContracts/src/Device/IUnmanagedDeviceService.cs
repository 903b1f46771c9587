using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Device
{
    /// <summary>
    /// A device the device server does not manage, known by the name a user gave it.
    /// </summary>
    public class UnmanagedDeviceModel
    {
        public string DeviceId { get; set; }

        public string DeviceName { get; set; }
    }

    /// <summary>
    /// The device service's unmanaged devices.
    /// </summary>
    [ServiceClient("device")]
    [RoutePrefix("unmanaged")]
    public interface IUnmanagedDeviceService : IBasicConnection
    {
        [HttpPost]
        [Route("")]
        Task<Microsoft.AspNetCore.Mvc.ActionResult<UnmanagedDeviceModel>> CreateUnmanagedDevice(string unmanagedDeviceName);

        [HttpGet]
        [Route("{unmanagedDeviceId}")]
        Task<UnmanagedDeviceModel> GetUnmanagedDevice(string unmanagedDeviceId);
    }
}
