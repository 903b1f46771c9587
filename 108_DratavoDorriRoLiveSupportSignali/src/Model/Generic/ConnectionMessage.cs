/*
 * Holds a typed unified message together with the signalling connection it belongs to. Both values
 * come from the primary constructor and can be replaced later through their setters.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;

public class ConnectionMessage<T>(ISignalingConnection connection, UnifiedMessage<T> message)
    where T : RequestBody
{
    public ISignalingConnection Connection { get; set; } = connection;
    public UnifiedMessage<T> Message { get; set; } = message;
}
