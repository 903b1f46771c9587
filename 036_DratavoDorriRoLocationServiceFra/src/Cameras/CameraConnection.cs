using System.ComponentModel.DataAnnotations.Schema;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
/// <summary>
/// Represents connection information of camera.
/// </summary>
[Table("CameraConnections")]
public abstract record CameraConnection : BaseModel
{
    /// <summary>
    /// Gets the identifier of the camera.
    /// </summary>
    public Guid CameraId { get; set; }

    /// <summary>
    /// Gets the connection type.
    /// </summary>
    public CameraConnectionType ConnectionType { get; set; }

    /// <summary>
    /// Gets the device service URI
    /// </summary>
    public required string DeviceServiceUri { get; set; }

    /// <summary>
    /// Gets the name of the user.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets the credential.
    /// </summary>
    public CameraCredential Credential { get; set; }

    /// <summary>
    /// Creates new <see cref="CameraConnection" />
    /// </summary>
    protected CameraConnection()
    {
        // Only Username gets a default here. Credential stays null until it is assigned.
        // DeviceServiceUri is required, so every object initializer of a concrete connection must
        // set it.
        Username = string.Empty;
    }
}
