using System.Collections.Concurrent;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.Framework.CommConnections.Common
{
    /// <summary>
    /// This is the custom context element to be stored as Comm Connection Context.
    /// The connection context is used to track connections that have been validated/authenticated.
    /// </summary>
    public sealed class CommConnectionContext
    {
        /// <summary>
        /// One context per connection, shared process-wide; a connection absent from this map has
        /// not checked in.
        /// </summary>
        private static readonly ConcurrentDictionary<ICommConnection, CommConnectionContext>
            Contexts = new ConcurrentDictionary<ICommConnection, CommConnectionContext>();

        private readonly ICommConnection m_connection;

        public bool IsValidated { get; private set; }

        /// <summary>
        /// Disconnects every tracked connection before emptying the map, so no connection stays
        /// open without a context.
        /// </summary>
        public static void Clear()
        {
            foreach(ICommConnection connection in Contexts.Keys)
            {
                connection.Disconnect();
            }

            Contexts.Clear();
        }

        public static CommConnectionContext Add(ICommConnection connection)
        {
            // GetOrAdd makes a repeated check-in return the existing context, keeping its
            // validated state.
            return Contexts.GetOrAdd(connection, c => new CommConnectionContext(c));
        }

        public static CommConnectionContext? Get(ICommConnection connection)
        {
            return Contexts.TryGetValue(connection, out CommConnectionContext context) ? context : null;
        }

        /// <summary>
        /// Once set, validation is never reset; removing the context is the only way back.
        /// </summary>
        public void Validate()
        {
            IsValidated = true;
        }

        /// <summary>
        /// Only drops the context from the map; the underlying connection is not closed here.
        /// </summary>
        public void Disconnect()
        {
            // Remove myself from the context dictionary
            Contexts.TryRemove(m_connection, out _);
        }

        private CommConnectionContext(ICommConnection connection)
        {
            m_connection = connection;
        }
    }
}
