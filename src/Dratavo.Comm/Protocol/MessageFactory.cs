using System.Collections.Concurrent;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Creates received messages by their type number.
    /// </summary>
    public static class MessageFactory
    {
        private static readonly ConcurrentDictionary<int, Func<Message>> Creators = new ConcurrentDictionary<int, Func<Message>>();

        /// <summary>
        /// Registers a message class under the type number its instances carry.
        /// </summary>
        /// <param name="type">A <see cref="Message"/> class with a public parameterless constructor.</param>
        /// <param name="force">Replaces a class already registered for the number; without it the
        /// first registration stays.</param>
        /// <returns>True if the class is now the one created for its number.</returns>
        public static bool Register(Type type, bool force = true)
        {
            if (type == null || !type.IsSubclassOf(typeof(Message)) || type.IsAbstract)
            {
                throw new ArgumentException($"{type} is not a concrete message class.", nameof(type));
            }

            var creator = () => (Message)Activator.CreateInstance(type);
            int number = creator().Type;
            if (force)
            {
                Creators[number] = creator;
                return true;
            }

            return Creators.TryAdd(number, creator);
        }

        public static bool Register<T>(bool force = true)
            where T : Message, new()
        {
            return Register(typeof(T), force);
        }

        /// <summary>
        /// Creates an empty message of the given type number, or null if no class is registered
        /// for it.
        /// </summary>
        public static Message Create(int type)
        {
            return Creators.TryGetValue(type, out var creator) ? creator() : null;
        }
    }
}
