using System;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// A client with no calls of its own, for use of the connection alone.
    /// </summary>
    public class BasicConnection : IBasicConnection
    {
        public BasicConnection(IConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public IConnection Connection { get; }
    }
}
