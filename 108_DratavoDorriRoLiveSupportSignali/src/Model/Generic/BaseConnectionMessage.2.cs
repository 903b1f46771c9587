/*
 * Pairs a signaling connection and message with a body already typed as T, so handlers can read
 * Body directly instead of parsing the message again.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic
{
    public class BaseConnectionMessage<T> : ConnectionMessage where T : RequestBody
    {
        public T Body { get; }

        /// <summary>
        /// Connection and message go to the non-generic base; only the typed body is kept here,
        /// read-only after construction.
        /// </summary>
        public BaseConnectionMessage(ISignalingConnection connection, IUnifiedMessage message, T body) : base(connection,
            message)
        {
            Body = body;
        }
    }
}
