using System;

using Newtonsoft.Json;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// A published message. Sender and SenderInstance tell which service of which process
    /// published it; this is also the shape sent between hosts.
    /// </summary>
    public class Message<T> : IMessage<T>, IMessageSender
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The service whose messenger published the message.
        /// </summary>
        public string Sender { get; set; }

        /// <summary>
        /// The process the message was published in.
        /// </summary>
        public Guid SenderInstance { get; set; }

        public T TypedContent { get; set; }

        [JsonIgnore]
        public object Content => TypedContent;
    }

    /// <summary>
    /// The publisher of a message, whatever its content type.
    /// </summary>
    internal interface IMessageSender
    {
        string Sender { get; }

        Guid SenderInstance { get; }
    }
}
