using System.Collections.Concurrent;
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Services
{
    /// <inheritdoc cref="ISupportRequestSubscriptionService"/>
    public class SupportRequestSubscriptionService : ISupportRequestSubscriptionService
    {
        private readonly ConcurrentDictionary<ISignalingConnection, SupportRequestGetConfig> _subscriptions = new();

        public SupportRequestGetConfig GetSubscription(ISignalingConnection connection)
        {
            return _subscriptions.TryGetValue(connection, out SupportRequestGetConfig config) ? config : null;
        }

        public void SetSubscription(ISignalingConnection connection, SupportRequestGetConfig config)
        {
            _subscriptions[connection] = config;
        }

        public IEnumerable<ISignalingConnection> GetSubscribers()
        {
            return _subscriptions.Keys;
        }

        public void RemoveSubscription(ISignalingConnection connection)
        {
            _subscriptions.TryRemove(connection, out _);
        }
    }
}
