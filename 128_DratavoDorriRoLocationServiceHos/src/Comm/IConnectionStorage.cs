/*
 * Internal contract where StoreCurrentConnection must run before CurrentConnection, which is
 * nullable, returns the stored connection of the current request.
 */
using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm;

internal interface IConnectionStorage
{
    /// <summary>
    ///     Stores a current request's connection in context.
    /// </summary>
    void StoreCurrentConnection();

    /// <summary>
    ///     Gets a connection which was previously stored in context.
    /// </summary>
    ICommConnection? CurrentConnection { get; }
}
