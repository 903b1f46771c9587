/*
 * A camera connection variant that adds an enabled flag and a flag to ignore certificate errors.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;

public record OnvifConnection : CameraConnection
{
    public bool Enabled { get; set; }

    public bool IgnoreCertificateErrors { get; set; }
}
