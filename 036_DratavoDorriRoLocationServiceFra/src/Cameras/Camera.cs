using System.ComponentModel.DataAnnotations.Schema;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
/// <summary>
/// Represents a camera information.
/// </summary>
[Table("Cameras")]
public record Camera : BaseModel
{
    /// <summary>
    /// Gets or sets the camera identifier. This property represents the ID of the camera when it is onboarded into the DorriRo system.
    /// </summary>
    public int XcsId { get; set; }

    /// <summary>
    /// Gets or sets the fully qualified domain name of the camera.
    /// </summary>
    public string Fqdn { get; set; }

    /// <summary>
    /// Gets or sets the name of the camera.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the host name of the camera.
    /// </summary>
    public string HostName { get; set; }

    /// <summary>
    /// Gets or sets the manufacturer of the camera.
    /// </summary>
    public string Manufacturer { get; set; }

    /// <summary>
    /// Gets or sets the model of the camera.
    /// </summary>
    public string Model { get; set; }

    /// <summary>
    /// Gets or sets the IP address of the camera.
    /// </summary>
    public string IpAddress { get; set; }

    /// <summary>
    /// Gets or sets the Mac address of the camera.
    /// </summary>
    public string MacAddress { get; set; }

    /// <summary>
    /// Gets or sets the serial number of the camera.
    /// </summary>
    public string Serial { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the camera has consent.
    /// </summary>
    public bool HasConsent { get; set; }

    /// <summary>
    /// Gets or sets the connection information of the camera.
    /// </summary>
    [ForeignKey("CameraId")]
    public ICollection<CameraConnection> ConnectionInfo { get; set; }

    /// <summary>
    /// Creates new <see cref="Camera" />
    /// </summary>
    public Camera()
    {
        // Every string starts empty rather than null, so a new camera's non-nullable properties
        // can be read or persisted before callers fill them in.
        Fqdn = string.Empty;
        Name = string.Empty;
        HostName = string.Empty;
        Manufacturer = string.Empty;
        Model = string.Empty;
        IpAddress = string.Empty;
        MacAddress = string.Empty;
        Serial = string.Empty;
        // Starting with an empty list lets callers add connections without a null check. Each
        // connection links back through its CameraId foreign key.
        ConnectionInfo = new List<CameraConnection>();
    }
}
