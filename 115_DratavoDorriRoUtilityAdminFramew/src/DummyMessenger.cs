using Dratavo.DorriRo.Framework.Messaging;

namespace Dratavo.DorriRo.Utility.Admin.Framework;

/// <summary>
/// The admin utility is not part of the services' message bus: publishing goes nowhere and no
/// message ever arrives. Registered for the framework classes that ask for an IMessenger.
/// </summary>
public class DummyMessenger : IMessenger
{
    public Task PublishAsync<T>(string name, T content) => Task.CompletedTask;

    public void Subscribe<T>(string name, Func<IMessage<T>, ResponseStatus> handler)
    {
    }

    public void Subscribe(string name, Type type, Func<IMessage, ResponseStatus> handler)
    {
    }

    public ResponseStatus HandleMessage(IMessage message) => ResponseStatus.NotHandled;

    public IMessengerQueue CreateQueue(IMessengerQueue parent = null) => throw new NotSupportedException("The admin utility has no message queues.");
}
