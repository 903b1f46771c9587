using System.Collections.Concurrent;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Handlers that take received messages before the messages' own processing.
    /// </summary>
    public sealed class MessageProcessorFactory
    {
        private readonly ConcurrentDictionary<Type, Func<Message, bool>> _processors = new ConcurrentDictionary<Type, Func<Message, bool>>();

        /// <summary>
        /// Gets the handlers the message queue asks first.
        /// </summary>
        public static MessageProcessorFactory GlobalInstance { get; } = new MessageProcessorFactory();

        /// <summary>
        /// Registers the handler of a message class and its subclasses; the handler returns false
        /// to leave a message to its own processing.
        /// </summary>
        /// <param name="processor">The handler.</param>
        /// <param name="force">Replaces a handler already registered for the class.</param>
        /// <returns>True if the handler is now the one for the class.</returns>
        public bool Register<T>(Func<T, bool> processor, bool force = true)
            where T : Message
        {
            ArgumentNullException.ThrowIfNull(processor);
            Func<Message, bool> handler = message => processor((T)message);
            if (force)
            {
                _processors[typeof(T)] = handler;
                return true;
            }

            return _processors.TryAdd(typeof(T), handler);
        }

        /// <summary>
        /// Hands the message to the handler of its class, or of the nearest base class that has
        /// one.
        /// </summary>
        /// <returns>True if a handler took the message.</returns>
        public bool ProcessMessage(Message message)
        {
            for (var type = message.GetType(); type != typeof(Message); type = type.BaseType)
            {
                if (_processors.TryGetValue(type, out var processor))
                {
                    return processor(message);
                }
            }

            return false;
        }
    }
}
