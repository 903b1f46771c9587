using Dratavo.DorriRo.LocationService.Framework.Core.Certificates;

namespace Dratavo.DorriRo.LocationService.Hosting.Client.Comm;

/// <summary>
/// Configuration for the Location Service client.
/// </summary>
public record ClientConfiguration
{
    /// <summary>
    /// Gets or sets whether to only allow a secure connection.
    /// This configuration only applies when connecting from outside the firewall.
    /// </summary>
    public bool SecureConnectionOnly { get; init; } = true;

    /// <summary>
    /// Gets or sets whether to use SSL.
    /// </summary>
    public bool UseSsl { get; init; } = true;

    /// <summary>
    /// Gets or sets the pulse interval in seconds.
    /// </summary>
    public int PulseInterval { get; init; }

    /// <summary>
    /// Gets or sets how many times to increment the delay before each retry.
    /// First retry is 5 seconds.
    /// Second retry is 10 seconds.
    /// Third retry is 20 seconds.
    /// </summary>
    public int DelayMaxIncrementTimes { get; init; }

    /// <summary>
    /// Gets or sets the client certificate configuration.
    /// </summary>
    public CertificateConfiguration? ClientCertificate { get; init; }
}
