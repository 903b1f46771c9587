namespace Dratavo.DorriRo.VideoAgent.Hosting.Configuration.Options;

/// <summary>
///     Connection options read from system config file, values match the defaults
///     in comm.ini used to configure the DorriRo Video Server
/// </summary>
public sealed class CommConnectionOptions
{
    public const string SectionKey = "CommConnectionOptions";

    /// <summary>
    ///     This value is used for exponentially growing connection delay intervals
    /// </summary>
    public int DelayMaxIncrementTimes { get; init; } = 3;

    /// <summary>
    ///     Interval between ping messages sent to keep the connection alive.
    /// </summary>
    public int PulseInterval { get; init; } = 300;

    /// <summary>
    ///     Allow only connections to use SSL
    /// </summary>
    public bool SecureConnectionsOnly { get; init; } = true;

    /// <summary>
    ///     Gets or Sets whether SSL should be used for outgoing connections
    /// </summary>
    public bool UseSsl { get; init; } = true;

    /// <summary>
    ///     Gets or Sets the connection timeout in milliseconds
    /// </summary>
    public int TimeoutMilliseconds { get; init; } = 10000;
}
