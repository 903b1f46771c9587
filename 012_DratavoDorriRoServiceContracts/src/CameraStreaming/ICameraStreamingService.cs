using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.CameraStreaming;

/// <summary>
/// REST client of the cameraStreaming service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("cameraStreaming")]
public interface ICameraStreamingService : IBasicConnection
{
}

/// <summary>
/// The camera streaming service's REST client.
/// </summary>
[ServiceClient("cameraStreaming")]
public interface CameraStreamingServiceClient : ICameraStreamingService
{
}
