/*
 * Guards remote calls from a DS server: the current call's connection must carry a DsServerContext
 * as its user context, and that context must have passed its secure-link check, or the call is
 * refused.
 */
using System;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.LiveSupport.Share;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Ida.Server.McDsServiceClient
{
    /// <summary>
    /// Validates the DS connection that is TLS-based before remoting calls!
    /// </summary>
    public class McDsConnectionValidator
    {
        public static void EnsureValidDsConnection()
        {
            ICommConnection connection = RemoteCallMsg.CurrentConnection;
            // A missing or foreign user context and an unvalidated one are refused the same way.
            if (!(connection.UserContext is DsServerContext dsContext) || !dsContext.IsValidated)
            {
                // The connection is closed before the exception, whether or not the caller handles
                // the exception.
                connection.Disconnect();
                // Security check!
                throw new UnauthorizedAccessException("Connection is not authenticated");
            }
        }
    }
}
