/*
 * Turns a UnifiedMessageHeader into a typed UnifiedMessage<T>. The by-name overload resolves the
 * content type from the message name and type. The typed overload then builds the message and
 * copies the header fields with AutoMapper. Unless the type is ContentLessMessage, it converts the
 * body and assigns it through a registered content assigner.
 */
using AutoMapper;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Helpers;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Json;

public class UnifiedMessageSerializer : IUnifiedMessageSerializer
{
    private readonly IMapper _mapper;

    public UnifiedMessageSerializer(IMapper mapper)
    {
        _mapper = mapper;
    }

    public IUnifiedMessage Deserialize(UnifiedMessageHeader messageHeader, Type contentType, out object content)
    {
        content = null;
        var message = Activator.CreateInstance(typeof(UnifiedMessage<>).MakeGenericType(contentType));
        _mapper.Map(messageHeader, message);
        // Content-less messages need no body or assigner; content stays null.
        if (contentType == typeof(ContentLessMessage))
        {
            (message as IUnifiedMessage).OriginalMessage = messageHeader;
            return message as IUnifiedMessage;
        }

        // Returns null, with content null, when no assigner is registered for the type or the
        // header has no body.
        if (!UnifiedMessageAssigner.GetByType(contentType, out var contentAssigner) || !messageHeader.Body.HasValue)
        {
            return null;
        }

        content = messageHeader.Body.Value.ToObject(contentType);
        contentAssigner.AssignContent(message, content);
        (message as IUnifiedMessage).OriginalMessage = messageHeader;
        (message as IUnifiedMessage).OriginalBody = content;
        return message as IUnifiedMessage;
    }

    public IUnifiedMessage Deserialize(UnifiedMessageHeader message, out object content)
    {
        content = null;
        // A null header, empty name or unregistered name and type yields null.
        if (message == null || string.IsNullOrEmpty(message.MessageName) ||
            !UnifiedMessageContentRegistrar.GetTypeByName(message.MessageName, message.MessageType, out var contentType))
        {
            return null;
        }

        return Deserialize(message, contentType, out content);
    }
}
