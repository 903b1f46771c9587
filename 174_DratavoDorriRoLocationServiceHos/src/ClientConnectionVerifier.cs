using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

namespace Dratavo.DorriRo.LocationService.Hosting.Client;

/// <summary>
/// Extension class for validating client connections.
/// </summary>
public static class ClientConnectionVerifier
{
    /// <summary>
    /// Validates whether the connection belongs to a registered client.
    /// If not, disconnects the connection and throws an <see cref="UnauthorizedAccessException"/>.
    /// </summary>
    public static void EnsureClientConnection(this ICommConnection connection)
    {
        // The type test also fails when UserContext is null or holds any other type, so a
        // connection that was never marked is always rejected.
        if (connection.UserContext is not LocationServiceClientId)
        {
            // The connection is closed before throwing so the caller cannot keep using an
            // unauthorized connection.
            connection.Disconnect();

            throw new UnauthorizedAccessException("Only Location Service client connections are allowed.");
        }
    }

    /// <summary>
    /// Marks the connection with the client ID, indicating it is a registered Location Service client connection.
    /// </summary>
    internal static void MarkClientConnection(this ICommConnection connection, ILocationServiceClient client)
    {
        // Overwrites any previous UserContext value.
        connection.UserContext = client.ClientId;
    }
}
