/*
 * Plain data record with an id, a component GUID, a running flag, and host, version and FQDN
 * strings that default to empty.
 */
namespace Dratavo.DorriRo.LocationService.Database.Access.Cameras;

public record CookDatabaseXvaModel
{
    public int Id { get; set; }

    public Guid ComponentId { get; set; }

    public string HostName { get; set; } = string.Empty;

    public bool IsRunning { get; set; }

    public string AppVersion { get; set; } = string.Empty;

    public string Fqdn { get; set; } = string.Empty;
}
