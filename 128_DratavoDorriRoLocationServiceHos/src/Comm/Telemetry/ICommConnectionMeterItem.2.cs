namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm.Telemetry;

/// <summary>
/// Connection telemetry: counts successful and failed connection attempts and tracks the live
/// connection collection.
/// </summary>
public interface ICommConnectionMeterItem
{

    /// <summary>
    /// Called to update the number of failed connections
    /// </summary>
    void ConnectionFailed();

    /// <summary>
    /// Called to update the number of successful connections
    /// </summary>
    void ConnectedSuccessfully();

    /// <summary>
    /// Called to register the live connections
    /// </summary>
    /// <param name="connections">All current live connections</param>
    void Initialize(System.Collections.ICollection connections);
}
