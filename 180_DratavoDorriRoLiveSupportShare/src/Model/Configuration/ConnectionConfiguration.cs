namespace Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;

/// <summary>
/// Nullable ints let unset values fall back to defaults; units are given by each suffix.
/// </summary>
public class ConnectionConfiguration
{
    public int? MaxConcurrentSignalingConnects { get; set; }
    public int? TimeOutOnDisconnectInSec { get; set; }
    public int? KeepAliveIntervalInSec { get; set; }
    public int? ClientKeepAliveIntervalInSec { get; set; }

    // Timeout for XCA-MCST PING/PONG. For CAPI/GA backend recommend 60 sec; for on-prem backend recommend 10sec
    public int? PongReplyTimeoutInSec { get; set; }

    // Specify the implementation type of IConnectionChecker interface used to report connection liveliness
    public ConnectionCheckerType ConnectionCheckerType { get; set; }
    /// <summary>
    /// Unset when null.
    /// </summary>
    public int? BatchingCount { get; set; }

}
