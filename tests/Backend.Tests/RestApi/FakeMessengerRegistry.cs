using System.Collections.Generic;
using Dratavo.DorriRo.Framework.Messaging;

namespace Backend.Tests.RestApi
{
    /// <summary>
    /// Keeps the messages handed to it and answers Handled.
    /// </summary>
    internal sealed class FakeMessengerRegistry : IMessengerRegistry
    {
        public List<Message<object>> Messages { get; } = new List<Message<object>>();

        public void RegisterMessengerByService(string serviceName, IMessenger messenger)
        {
        }

        public ResponseStatus HandleMessage(Message<object> message)
        {
            Messages.Add(message);
            return ResponseStatus.Handled;
        }
    }
}
