/*
 * Checks incoming server connections in two stages. ValidateConnection first requires a JWT whose
 * subject parses as a Guid equal to the server id. It then sets up the context of the current
 * remote-call connection and validates it, returning that connection or null. EnsureValidated
 * guards later messages on the same connection: it disconnects and throws if no context exists yet
 * or the context is not validated.
 */
using System;
using Microsoft.IdentityModel.Tokens;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.MobiControl.DeploymentServer;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Landanix.Shared;
using JwtSecurityToken = System.IdentityModel.Tokens.Jwt.JwtSecurityToken;

namespace Ida.Server.Chat;

internal sealed class CommConnectionValidator : IConnectionValidator
{
    public ICommConnection ValidateConnection(Guid serverId, string token)
    {
        if (!IsValidToken(serverId, token))
        {
            return null;
        }

        var connection = RemoteCallMsg.CurrentConnection;
        var serverContext = ManagerContext.Init(connection);
        // Validate runs only when Init returned an unvalidated context. The second check below
        // catches a Validate call that did not succeed.
        if (!serverContext.IsValidated)
        {
            serverContext.Validate(serverId);
        }

        if (!serverContext.IsValidated)
        {
            return null;
        }

        return connection;
    }

    public void EnsureValidated()
    {
        var connection = RemoteCallMsg.CurrentConnection;
        var serverContext = ManagerContext.FromConnection(connection);

        if (serverContext == null)
        {
            connection.Disconnect();
            throw new InvalidOperationException("Invalid message received before server check-in");
        }

        if (!serverContext.IsValidated)
        {
            ((ConnectionContext)serverContext).Disconnect();
            throw new UnauthorizedAccessException("Invalid message received before server is authenticated");
        }
    }

    private static bool IsValidToken(Guid id, string token)
    {
        try
        {
            JwtSecurityTokenHelpers.ValidateJwt(token, out SecurityToken securityToken);

            var jwtToken = (JwtSecurityToken)securityToken;
            return Guid.TryParse(jwtToken.Subject, out var tokenSubject) &&
                   tokenSubject == id;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
