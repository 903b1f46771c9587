/*
 * A camera connection variant that adds a preview stream URI, which defaults to empty.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;

public record RtspConnection : CameraConnection
{
    public string PreviewStreamUri { get; set; } = string.Empty;
}
