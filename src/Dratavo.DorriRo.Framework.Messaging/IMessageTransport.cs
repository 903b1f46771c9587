using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// Carries published messages beyond the messenger that published them.
    /// </summary>
    public interface IMessageTransport
    {
        /// <summary>
        /// The name the transport is registered and configured under.
        /// </summary>
        string TransportName { get; }

        Task SendAsync(IMessage message);
    }
}
