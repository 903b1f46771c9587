using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Messaging;

namespace Backend.Tests.FrameworkMessaging
{
    internal sealed class FakeTransport : IMessageTransport
    {
        public FakeTransport(string transportName)
        {
            TransportName = transportName;
        }

        public string TransportName { get; }

        public List<IMessage> Sent { get; } = new List<IMessage>();

        public Task SendAsync(IMessage message)
        {
            Sent.Add(message);
            return Task.CompletedTask;
        }
    }
}
