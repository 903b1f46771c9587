using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using log4net;

using Newtonsoft.Json.Linq;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging.Configuration;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// The messenger of one hosted service. A published message first reaches the handlers
    /// subscribed here, then goes to the transports: those listed for its name in the "messaging"
    /// section, or all of them.
    /// </summary>
    public class Messenger : IMessenger
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Messenger));

        private static readonly MethodInfo ToTypedMessageMethod = typeof(Messenger).GetMethod(nameof(ToTypedMessage), BindingFlags.NonPublic | BindingFlags.Static);

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// Tells the messages published in this process from those of other processes.
        /// </summary>
        public static readonly Guid Instance = Guid.NewGuid();

        public Messenger(MessagingConfig messagingConfig, IEnumerable<MessageConfigElement> messageTypes, IEnumerable<IMessageTransport> messageTransports)
        {
            MessagingConfig = messagingConfig ?? throw new ArgumentNullException(nameof(messagingConfig));
            MessageTypes = messageTypes?.ToList() ?? new List<MessageConfigElement>();
            MessageTransports = messageTransports?.ToList() ?? new List<IMessageTransport>();
        }

        /// <summary>
        /// The service the messenger publishes for; set by <see cref="Initialize"/>.
        /// </summary>
        public string ServiceName { get; private set; }

        private MessagingConfig MessagingConfig { get; }

        private IList<MessageConfigElement> MessageTypes { get; }

        private IList<IMessageTransport> MessageTransports { get; }

        public void Initialize(string serviceName)
        {
            ServiceName = serviceName;
        }

        public async Task PublishAsync<T>(string name, T content)
        {
            Log.TraceBegin();
            var message = new Message<T>
            {
                Id = Guid.NewGuid(),
                Name = name,
                Sender = ServiceName,
                SenderInstance = Instance,
                TypedContent = content
            };

            HandleMessage(message);

            if (MessagingConfig.TransportsEnabled)
            {
                await Task.WhenAll(GetTransports(name).Select(transport => transport.SendAsync(message))).ConfigureAwait(false);
            }

            Log.TraceEnd();
        }

        public void Subscribe<T>(string name, Func<IMessage<T>, ResponseStatus> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            Subscribe(name, typeof(T), message => handler((IMessage<T>)message));
        }

        public void Subscribe(string name, Type type, Func<IMessage, ResponseStatus> handler)
        {
            var toTypedMessage = (Func<IMessage, IMessage>)ToTypedMessageMethod.MakeGenericMethod(type ?? throw new ArgumentNullException(nameof(type)))
                .CreateDelegate(typeof(Func<IMessage, IMessage>));

            lock (_subscriptions)
            {
                _subscriptions.Add(new Subscription(name, toTypedMessage, handler ?? throw new ArgumentNullException(nameof(handler))));
            }
        }

        public ResponseStatus HandleMessage(IMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            Subscription[] subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.Where(s => s.Name == message.Name).ToArray();
            }

            var result = ResponseStatus.Ignore;
            foreach (var subscription in subscriptions)
            {
                ResponseStatus status;
                try
                {
                    status = subscription.Handler(subscription.ToTypedMessage(message));
                }
                catch (Exception e)
                {
                    // A failing handler does not keep the message from the others.
                    Log.Error($"Handler of message {message.Name} ({message.Id}) failed", e);
                    status = ResponseStatus.Failed;
                }

                result = (ResponseStatus)Math.Max((int)result, (int)status);
                if (status >= ResponseStatus.ProcessedAndStopHandling)
                {
                    break;
                }
            }

            return result;
        }

        public IMessengerQueue CreateQueue(IMessengerQueue parent = null)
        {
            return new MessengerQueue(this, parent);
        }

        private IEnumerable<IMessageTransport> GetTransports(string name)
        {
            var messageType = MessageTypes.FirstOrDefault(m => m.Name == name);
            if (messageType == null)
            {
                return MessageTransports;
            }

            var transportNames = messageType.Transports.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return MessageTransports.Where(transport => transportNames.Contains(transport.TransportName, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gives the message's content the subscriber's type; content from another host arrives
        /// as JSON.
        /// </summary>
        private static IMessage ToTypedMessage<T>(IMessage message)
        {
            if (message is IMessage<T> typedMessage)
            {
                return typedMessage;
            }

            var content = message.Content switch
            {
                null => default,
                T value => value,
                JToken token => token.ToObject<T>(),
                var value => JToken.FromObject(value).ToObject<T>()
            };

            return new Message<T>
            {
                Id = message.Id,
                Name = message.Name,
                TypedContent = content
            };
        }

        private sealed record Subscription(string Name, Func<IMessage, IMessage> ToTypedMessage, Func<IMessage, ResponseStatus> Handler);
    }
}
