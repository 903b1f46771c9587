using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// Publishes messages by name and calls the handlers subscribed to them.
    /// </summary>
    public interface IMessenger
    {
        /// <summary>
        /// Calls this messenger's handlers of the name, then hands the message to the transports.
        /// </summary>
        Task PublishAsync<T>(string name, T content);

        void Subscribe<T>(string name, Func<IMessage<T>, ResponseStatus> handler);

        /// <summary>
        /// The handler receives an <see cref="IMessage{T}"/> of the given content type.
        /// </summary>
        void Subscribe(string name, Type type, Func<IMessage, ResponseStatus> handler);

        /// <summary>
        /// Calls the handlers subscribed to the message's name, in the order they subscribed.
        /// </summary>
        ResponseStatus HandleMessage(IMessage message);

        /// <summary>
        /// A queue whose messages are published when it is flushed; with a parent, flushing moves
        /// them to the parent instead.
        /// </summary>
        IMessengerQueue CreateQueue(IMessengerQueue parent = null);
    }
}
