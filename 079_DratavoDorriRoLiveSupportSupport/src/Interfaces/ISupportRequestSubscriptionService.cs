using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;

/// <summary>
/// Holds at most one config per signaling connection, because SetSubscription replaces any existing
/// one. GetSubscribers yields each subscribed connection once, so callers need not deduplicate.
/// </summary>
public interface ISupportRequestSubscriptionService
{
    /// <summary>
    /// Return a config with subscription info for a specified connection.
    /// </summary>
    /// <returns>The subscription config of the connection</returns>
    SupportRequestGetConfig GetSubscription(ISignalingConnection connection);
    
    /// <summary>
    /// Sets config as subscription for a specified connection. Replaces existing subscriptions.
    /// </summary>
    void SetSubscription(ISignalingConnection connection, SupportRequestGetConfig config);
    
    /// <summary>
    /// Returns collection of unique connections that are subscribed to events
    /// </summary>
    IEnumerable<ISignalingConnection> GetSubscribers();

    /// <summary>
    /// Removes subscription for a specified connection
    /// </summary>
    void RemoveSubscription(ISignalingConnection connection);
}
