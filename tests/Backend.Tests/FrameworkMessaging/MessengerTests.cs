using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.FrameworkMessaging
{
    public class MessengerTests
    {
        public class HostPing
        {
            public int HostId { get; set; }
        }

        [Fact]
        public async Task PublishAsync_ReachesTheLocalHandlerAndEachTransport()
        {
            var rest = new FakeTransport("rest");
            var other = new FakeTransport("other");
            var messenger = new Messenger(new MessagingConfig(), null, new[] { rest, other });
            messenger.Initialize("system");
            IMessage<int> received = null;
            messenger.Subscribe<int>("Host.Ping", message => { received = message; return ResponseStatus.Ok; });

            await messenger.PublishAsync("Host.Ping", 7);

            Assert.Equal(7, received.TypedContent);
            Assert.Equal("Host.Ping", received.Name);
            Assert.Same(received, Assert.Single(rest.Sent));
            Assert.Same(received, Assert.Single(other.Sent));
        }

        [Fact]
        public async Task PublishAsync_HandsAListedMessageOnlyToItsTransportsAndNoneWhenTransportsAreOff()
        {
            var rest = new FakeTransport("rest");
            var other = new FakeTransport("other");
            var messageTypes = new[]
            {
                new MessageConfigElement { Name = "Host.Ping", Transports = "rest" },
                new MessageConfigElement { Name = "Host.Local" }
            };
            var messenger = new Messenger(new MessagingConfig(), messageTypes, new[] { rest, other });

            await messenger.PublishAsync("Host.Ping", 1);
            await messenger.PublishAsync("Host.Local", 2);
            await new Messenger(new MessagingConfig { TransportsEnabled = false }, null, new[] { rest, other }).PublishAsync("Host.Ping", 3);

            Assert.Equal(1, Assert.Single(rest.Sent).Content);
            Assert.Empty(other.Sent);
        }

        [Fact]
        public void HandleMessage_CarriesOnPastAFailingHandlerAndStopsAtAStopStatus()
        {
            var messenger = new Messenger(new MessagingConfig(), null, null);
            var called = new List<string>();
            messenger.Subscribe<int>("Ticket.Updated", _ => { called.Add("failing"); throw new InvalidOperationException(); });
            messenger.Subscribe<int>("Ticket.Updated", _ => { called.Add("stopping"); return ResponseStatus.SuccessfulNoOtherListeners; });
            messenger.Subscribe<int>("Ticket.Updated", _ => { called.Add("late"); return ResponseStatus.Ok; });

            var status = messenger.HandleMessage(new Message<int> { Name = "Ticket.Updated", TypedContent = 1 });

            Assert.Equal(new[] { "failing", "stopping" }, called);
            Assert.Equal(ResponseStatus.SuccessfulNoOtherListeners, status);
        }

        [Fact]
        public void Registry_GivesAMessageFromATransportToTheOtherServicesInTheirContentType()
        {
            var system = new Messenger(new MessagingConfig(), null, null);
            var device = new Messenger(new MessagingConfig(), null, null);
            system.Initialize("system");
            device.Initialize("device");
            var registry = new MessengerRegistry();
            registry.RegisterMessengerByService("system", system);
            registry.RegisterMessengerByService("device", device);
            HostPing systemPing = null;
            HostPing devicePing = null;
            system.Subscribe<HostPing>("Host.Ping", message => { systemPing = message.TypedContent; return ResponseStatus.Ok; });
            device.Subscribe<HostPing>("Host.Ping", message => { devicePing = message.TypedContent; return ResponseStatus.Handled; });

            // Sent back to this process by the system service, which has handled it already.
            var status = registry.HandleMessage(new Message<object>
            {
                Name = "Host.Ping",
                Sender = "system",
                SenderInstance = Messenger.Instance,
                TypedContent = JObject.Parse("{\"HostId\":3}")
            });

            Assert.Null(systemPing);
            Assert.Equal(3, devicePing.HostId);
            Assert.Equal(ResponseStatus.Handled, status);
        }

        [Fact]
        public async Task Queue_PublishesItsMessagesInOrderOnlyWhenFlushed()
        {
            var messenger = new Messenger(new MessagingConfig(), null, null);
            var received = new List<int>();
            messenger.Subscribe<int>("Report.Execute", message => { received.Add(message.TypedContent); return ResponseStatus.Ok; });
            var parent = messenger.CreateQueue();
            var queue = messenger.CreateQueue(parent);

            queue.Publish("Report.Execute", 1);
            queue.Publish("Report.Execute", 2);
            queue.Flush();
            Assert.Empty(received);

            await parent.FlushAsync();
            Assert.Equal(new[] { 1, 2 }, received);
        }
    }
}
