using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;

namespace Dratavo.Mellerex.Share.Utils.UnifiedMessages.Extensions;

public static class UnifiedMessageExtension
{
    /// <summary>
    /// This extention only works if <see cref="UnifiedMessageHeader.Body"/> payload is json formatted and represents same
    /// generic type as <see cref="Body{T}.Content"/>, <see cref="T"/>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="message"></param>
    /// <returns></returns>
    public static UnifiedMessage<T> ToEntity<T>(this IUnifiedMessage message) where T : RequestBody => message as UnifiedMessage<T>;
}
