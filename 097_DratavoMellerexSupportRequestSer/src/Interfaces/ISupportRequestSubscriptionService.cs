/*
 * Declares a per-connection store of SupportRequestGetConfig subscriptions keyed by
 * ISignalingConnection, with get, set, remove and a listing of the subscribed connections.
 */
using System.Collections.Generic;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;

namespace Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces
{
    public interface ISupportRequestSubscriptionService
    {
        SupportRequestGetConfig GetSubscription(ISignalingConnection connection);
        void SetSubscription(ISignalingConnection connection, SupportRequestGetConfig config);
        IEnumerable<ISignalingConnection> GetSubscribers();
        void RemoveSubscription(ISignalingConnection connection);
    }
}
