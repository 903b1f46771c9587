using System.Collections.Generic;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Service.Contracts;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.MobiControl.Integration.DorriRo.RPC;

namespace Ida.Server.McDsServiceClient
{
	/// <summary>
	/// Keeps track of a connected DS server.
	/// </summary>
	internal class DsServerContext
	{
		private readonly ICommConnection _connection;

		public int ServerId { get; }

        public IMobiControlCommands DsClient { get; }
		
		public bool IsValidated { get; private set; }

		public HashSet<System.Guid> Sessions { get; } = new HashSet<System.Guid>();

        public DsServerContext(int serverId, IMobiControlCommands dsCommandInterface, ICommConnection connection)
		{
            ServerId = serverId;
            DsClient = dsCommandInterface;
            _connection = connection;

            // The context is attached to the connection so EnsureValidDsConnection can find it
            // through UserContext.
            _connection.UserContext = this;
        }

        public bool ValidateConnection()
        {
			//If the DS connects over a secure link, we validate. Otherwise, we don't
            IsValidated = _connection != null && _connection.DataLink.IsSecure();

            return IsValidated;
		}

	}
}
