namespace Dratavo.DorriRo.VideoAgent.Configuration.Options;

/// <summary>
/// Communication and connection options for the MobiControl SDK.
/// Default values are those of the SDK. 
/// </summary>
public sealed class CommConnectionOptions
{
  /// <summary>
  /// The configuration section key.
  /// </summary>
  public const string SectionKey = "CommConnectionOptions";

  /// <summary>
  /// The maximum number of times to increment the delay milliseconds is attempting to connect.
  /// The max amount of time to wait before trying to connect again is
  ///    delay milliseconds * delay increment value
  /// </summary>
  public int DelayMaxIncrementTimes { get; init; } = 3;

  /// <summary>
  /// The amount of time in milliseconds to wait between attempts to connect. 
  /// </summary>
  public int DelayMilliseconds { get; init; } = 10000;

  /// <summary>
  /// The amount of time in milliseconds between attempts to establish a connection.
  /// </summary>
  public int PulseInterval { get; init; } = 300;

  /// <summary>
  /// Only secured SSL connections are allowed when true.
  /// </summary>
  public bool SecureConnectionsOnly { get; init; } = true;

  /// <summary>
  /// The number of milliseconds to wait for the connection to be established.
  /// </summary>
  public int TimeoutMilliseconds { get; init; } = 10000;

  /// <summary>
  /// Use a SSL protocol to connect to MobiControl server when true.
  /// </summary>
  public bool UseSsl { get; init; } = true;
}
