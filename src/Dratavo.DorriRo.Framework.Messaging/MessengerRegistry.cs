using System;
using System.Collections.Concurrent;

namespace Dratavo.DorriRo.Framework.Messaging
{
    public class MessengerRegistry : IMessengerRegistry
    {
        private readonly ConcurrentDictionary<string, IMessenger> _messengers = new ConcurrentDictionary<string, IMessenger>(StringComparer.OrdinalIgnoreCase);

        public void RegisterMessengerByService(string serviceName, IMessenger messenger)
        {
            _messengers[serviceName ?? throw new ArgumentNullException(nameof(serviceName))] = messenger ?? throw new ArgumentNullException(nameof(messenger));
        }

        public ResponseStatus HandleMessage(Message<object> message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var result = ResponseStatus.Ignore;
            foreach (var (serviceName, messenger) in _messengers)
            {
                if (message.SenderInstance == Messenger.Instance && string.Equals(message.Sender, serviceName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                result = (ResponseStatus)Math.Max((int)result, (int)messenger.HandleMessage(message));
            }

            return result;
        }
    }
}
