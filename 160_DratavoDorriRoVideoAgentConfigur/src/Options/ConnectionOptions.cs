namespace Dratavo.DorriRo.VideoAgent.Configuration.Options;

/// <summary>
/// Options for the connection to the MobiControl server.
/// </summary>
public sealed class ConnectionOptions
{
  /// <summary>
  /// The configuration section key.
  /// </summary>
  public const string SectionKey = "Connection";

  /// <summary>
  /// List of MobiControl server addresses, separated by semi-colon
  /// </summary>
  public string ServerAddresses { get; init; }

  /// <summary>
  /// The server authentication token.
  /// </summary>
  public string Token { get; init; }

  /// <summary>
  /// The unique identifier for this device in the dorriRo system.
  /// </summary>
  public string ComponentId { get; init; }
}
