using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// The remote control service's settings and sessions, as other services call them.
    /// </summary>
    [ServiceClient("remotecontrol")]
    [RoutePrefix("")]
    public interface IRemoteControlService : IBasicConnection
    {
        [HttpGet]
        [Route("config/screencapture")]
        Task<ScreenCaptureConfig> GetScreenCaptureConfig();

        [HttpPut]
        [Route("config/screencapture")]
        Task<ScreenCaptureConfig> UpdateScreenCaptureConfig([FromBody] ScreenCaptureConfig screenCaptureConfig);

        [HttpGet]
        [Route("config/videorecording")]
        Task<VideoRecordingUserConfig> GetVideoRecordingConfig();

        [HttpPut]
        [Route("config/videorecording")]
        Task<VideoRecordingUserConfig> UpdateVideoRecordingConfig([FromBody] VideoRecordingUserConfig videoRecordingConfig);

        [HttpGet]
        [Route("config/devicelogSettings")]
        Task<DeviceLogConfig> GetDeviceLogConfig();

        [HttpPut]
        [Route("config/devicelogSettings")]
        Task<DeviceLogConfig> UpdateDeviceLogConfig([FromBody] DeviceLogConfig deviceLogConfig);

        [HttpGet]
        [Route("config/screenSettings")]
        Task<ScreenSettingsConfig> GetScreenSettingsConfig();

        [HttpPut]
        [Route("config/screenSettings")]
        Task<ScreenSettingsConfig> UpdateScreenSettingsConfig([FromBody] ScreenSettingsConfig screenSettingsConfig);

        [HttpGet]
        [Route("hosts")]
        Task<IEnumerable<string>> GetAllHosts();

        [HttpGet]
        [Route("rcsessions")]
        Task<IEnumerable<RemoteControlSessionModel>> GetAllRemoteControlSessions();

        [HttpPost]
        [Route("rcsessions/createDownload")]
        Task<string> CreateDownload([FromBody] CreateDownload createDownloadModel);
    }
}
