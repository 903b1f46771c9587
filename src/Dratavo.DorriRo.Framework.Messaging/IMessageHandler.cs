using System;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// Handles the messages of one name whose content has one type.
    /// </summary>
    public interface IMessageHandler
    {
        Type ExpectedMessageType { get; }

        string ExpectedMessageName { get; }

        ResponseStatus HandleMessage(IMessage message);
    }

    public interface IMessageHandler<T> : IMessageHandler
    {
        ResponseStatus HandleMessage(IMessage<T> message);
    }
}
