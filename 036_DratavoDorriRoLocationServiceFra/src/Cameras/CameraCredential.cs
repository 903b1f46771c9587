using System.ComponentModel.DataAnnotations.Schema;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;

/// <summary>
/// Stored separately in its own table and keyed by the owning connection's identifier.
/// </summary>
[Table("CameraCredentials")]
public record CameraCredential
{
    /// <summary>
    /// Gets or sets the identifier of camera connection credential.
    /// </summary>
    public Guid CameraConnectionId { get; set; }

    /// <summary>
    /// Gets or sets the secret.
    /// </summary>
    public string Secret { get; set; }

    /// <summary>
    /// Creates new <see cref="CameraCredential" />
    /// </summary>
    public CameraCredential()
    {
        // An empty secret is the default, so a credential is never created with a null Secret.
        Secret = string.Empty;
    }
}
