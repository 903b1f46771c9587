/*
 * Validates a connection from a server id and a token, and guards later calls.
 */
using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    public interface IConnectionValidator
    {
        ICommConnection ValidateConnection(Guid serverId, string token);
        void EnsureValidated();
    }
}
