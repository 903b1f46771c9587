using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm;

/// <summary>
/// Stores a reference to the current connection.
/// </summary>
internal interface IConnectionStorage
{
    /// <summary>
    /// Store the current connection.
    /// </summary>
    void StoreCurrentConnection();

    /// <summary>
    /// The current connection.
    /// </summary>
    ICommConnection CurrentConnection { get; }
}
