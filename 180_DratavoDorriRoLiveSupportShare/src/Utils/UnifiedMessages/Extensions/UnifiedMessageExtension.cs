/*
 * Casts a message to UnifiedMessage<T>. The result is null when the message is not one, for
 * example a UnifiedMessage<A> requested as B, since generic classes are invariant.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages.Extensions
{
    public static class UnifiedMessageExtension
    {
        public static UnifiedMessage<T> ToEntity<T>(this IUnifiedMessage message) where T : RequestBody
        {
            return message as UnifiedMessage<T>;
        }
    }
}
