/*
 * Bundles a signaling connection with a unified message whose body type is T. Both properties have
 * public setters, so either can be replaced after construction. The constructor stores its
 * arguments as given, with no checks.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic
{
    public class ConnectionMessage<T> where T : RequestBody
    {
        public ISignalingConnection Connection { get; set; }
        public UnifiedMessage<T> Message { get; set; }

        public ConnectionMessage(ISignalingConnection connection, UnifiedMessage<T> message)
        {
            Connection = connection;
            Message = message;
        }
    }
}
