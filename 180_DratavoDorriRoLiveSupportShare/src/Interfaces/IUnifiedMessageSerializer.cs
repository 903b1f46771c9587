/*
 * Turns a UnifiedMessageHeader into an IUnifiedMessage. The decoded content comes back separately
 * through the out parameter.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface IUnifiedMessageSerializer
    {
        public IUnifiedMessage Deserialize(UnifiedMessageHeader message,
            out object content);
    }
}
