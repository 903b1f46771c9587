namespace Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;

/// <summary>
/// The <c>ServiceInstanceDns</c> record.
/// </summary>
public record ServiceInstanceDns
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public int Id { get; init; }

    /// <summary>
    /// Gets or sets the identifier of the service instance.
    /// </summary>
    /// <value>
    /// The service instance identifier.
    /// </value>
    public int ServiceInstanceId { get; init; }

    /// <summary>
    /// Gets or sets the host name.
    /// </summary>
    /// <value>
    /// The host name.
    /// </value>
    public string HostName { get; init; } = string.Empty;

    /// <summary>
    /// Gets or sets the port.
    /// </summary>
    /// <value>
    /// The port.
    /// </value>
    public int Port { get; init; }
}
