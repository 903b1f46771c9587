/*
 * Checks a peer's token for the given server ID and returns null if it fails. On success it takes
 * the connection of the remote call being served, records it in CommConnectionContext, marks it
 * validated and returns it to the caller.
 */
using Dratavo.DorriRo.Framework.CommConnections.Common;

namespace Dratavo.DorriRo.Framework.CommConnections.XdsToXds
{
    public class CommConnectionValidator : IConnectionValidator
    {
        public Comm.Protocol.ICommConnection ValidateConnection(System.Guid serverId, string token)
        {
            var isValid = CommConnectionsHelper.ValidateToken(serverId, token);
            if (!isValid)
            {
                return null;
            }

            var commConnection = MobiControl.DataTypes.Messages.RemoteCallMsg.CurrentConnection;
            CommConnectionContext.Add(commConnection).Validate();

            return commConnection;
        }

        public void EnsureValidated()
        {
            CommConnectionsHelper.EnsureAuthenticated();
        }
    }
}
