/*
 * Keeps the current comm connection in an AsyncLocal, so a connection captured in one call flow
 * stays visible to later awaits in that flow. It falls back to the library's current connection
 * when none was stored.
 */
using System.Diagnostics.CodeAnalysis;

using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm;

[ExcludeFromCodeCoverage(Justification = "Just a wrapper around static properties.")]
internal class ConnectionStorage : IConnectionStorage
{
    private static readonly AsyncLocal<ICommConnection> Storage = new AsyncLocal<ICommConnection>();

    public void StoreCurrentConnection()
    {
        // A null current connection leaves any stored value in place.
        var current = RemoteCallMsg.CurrentConnection;

        if (current is not null)
        {
            Storage.Value = current;
        }
    }

    /// <summary>
    /// A value stored in this async flow takes precedence over the library's current connection.
    /// </summary>
    public ICommConnection CurrentConnection => Storage.Value ?? RemoteCallMsg.CurrentConnection;
}
