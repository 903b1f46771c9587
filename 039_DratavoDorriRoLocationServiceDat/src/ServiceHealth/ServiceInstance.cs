namespace Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;

/// <summary>
/// The <c>ServiceInstance</c> record.
/// </summary>
public record ServiceInstance
{
    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>
    /// The identifier.
    /// </value>
    public int Id { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether this object is online.
    /// </summary>
    /// <value>
    ///     <c>true</c> if this object is online; otherwise, <c>false</c>.
    /// </value>
    public bool IsOnline { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is primary.
    /// </summary>
    /// <value>
    ///     <c>true</c> if this instance is primary; otherwise, <c>false</c>.
    /// </value>
    public bool IsPrimary { get; set; }

    /// <summary>
    /// Gets or sets the time of the last status update, in UTC.
    /// </summary>
    public DateTime UpdatedDateTimeUtc { get; set; }

    /// <summary>
    /// Gets or sets the update frequency.
    /// </summary>
    /// <value>
    /// The update frequency.
    /// </value>
    public int UpdateFrequency { get; set; }

    /// <summary>
    /// Gets or sets the db server dns.
    /// </summary>
    /// <value>
    /// The db server dns.
    /// </value>
    public IList<ServiceInstanceDns> Dnses { get; init; } = new List<ServiceInstanceDns>();
}
