/*
 * Turns a UnifiedMessageHeader into a typed UnifiedMessage. The name-based overload looks up the
 * content type in the registrar. The type-based overload then builds the generic instance,
 * converts the body to that type and hands it to a per-type assigner. It returns null when the
 * type or assigner is unknown or the body is missing.
 */
using AutoMapper;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Helpers;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages;
using System;

namespace Dratavo.Mellerex.Share.Utils.Json
{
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

            // Creates UnifiedMessage closed over the content type by reflection and fills its
            // header fields through the mapper.
            var unifiedMessage = Activator.CreateInstance(typeof(UnifiedMessage<>).MakeGenericType(contentType));

            _mapper.Map(messageHeader, unifiedMessage);

            // Content-less messages skip body conversion and keep only the header as the original
            // message.
            if (contentType == typeof(ContentLessMessage))
            {
                (unifiedMessage as IUnifiedMessage).OriginalMessage = messageHeader;
                return unifiedMessage as IUnifiedMessage;
            }

            // Returns null, with content left null, when no assigner is registered for the type or
            // the header has no body.
            if (!UnifiedMessageAssigner.GetByType(contentType, out var assigner) || !messageHeader.Body.HasValue)
                return null;

            content = messageHeader.Body.Value.ToObject(contentType);
            assigner.AssignContent(unifiedMessage, content);

            (unifiedMessage as IUnifiedMessage).OriginalMessage = messageHeader;
            (unifiedMessage as IUnifiedMessage).OriginalBody = content;

            return unifiedMessage as IUnifiedMessage;
        }        

        public IUnifiedMessage Deserialize(UnifiedMessageHeader message, out object content)
        {
            content = null;
            if (message == null ||
                string.IsNullOrEmpty(message.MessageName) ||
                !UnifiedMessageContentRegistrar.GetTypeByName(message.MessageName, message.MessageType, out var contentType))
                return null;
            return Deserialize(message, contentType, out content);
        }
    }
}
