/*
 * Pairs a connection and an unified message with a typed request body that is kept separately. The
 * connection and the message go to the base ConnectionMessage constructor.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;

public class BaseConnectionMessage<T> : ConnectionMessage where T : RequestBody
{
    public T Body { get; }

    public BaseConnectionMessage(ISignalingConnection connection, Share.Model.UniversalMessages.Interfaces.IUnifiedMessage message, T body) : base(connection, message)
    {
        Body = body;
    }
}
