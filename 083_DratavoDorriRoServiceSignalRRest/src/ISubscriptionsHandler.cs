/*
 * Contract for registering message callbacks on a messenger and for adding or removing a
 * connection's topic subscriptions.
 */
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Service.Contracts.SignalR;

namespace Dratavo.DorriRo.Service.SignalR.RestApi
{
    public interface ISubscriptionsHandler
    {
        void Subscribe(IMessenger messenger);
        void SubscribeTopic(string connectionId, TopicDescriptor topicDescriptor);
        void UnsubscribeTopic(string connectionId, TopicDescriptor topicDescriptor);
    }
}
