/*
 * Turns a UnifiedMessageHeader into an IUnifiedMessage through the serializer and reports whether
 * it passed validation. ProcessMessage wraps the work so any exception is logged and reported as
 * false; TryDeserializeInternal deserializes, then validates the envelope and, for messages with
 * content, the original payload as well, logging every validation error.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.Handlers;

/// <inheritdoc/>
public class UnifiedMessageProcessor : IUnifiedMessageProcessor
{
    private readonly ILogger<UnifiedMessageProcessor> _logger;

    private readonly IUnifiedMessageSerializer _messageSerializer;

    public UnifiedMessageProcessor(
       ILogger<UnifiedMessageProcessor> logger,
       IUnifiedMessageSerializer unifiedMessageSerializer)
    {
        _logger = logger;
        _messageSerializer = unifiedMessageSerializer;
    }

    /// <inheritdoc />
    public bool ProcessMessage(UnifiedMessageHeader message, out IUnifiedMessage internalMessage)
    {
        // Assigned first so the out value is defined if the inner call throws; it can still be
        // non-null when false is returned, since a message that deserialized but failed validation
        // is passed out too.
        internalMessage = null;
        try
        {
            return ProcessMessageCore(message, out internalMessage);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while processing message");
            return false;
        }
    }

    private bool ProcessMessageCore(UnifiedMessageHeader context, out IUnifiedMessage internalMessage)
    {
        return TryDeserializeInternal(context, out internalMessage);
    }

    private bool TryDeserializeInternal(UnifiedMessageHeader context, out IUnifiedMessage internalMessage)
    {
        internalMessage = _messageSerializer.Deserialize(context, out object originalMessage);

        if (internalMessage == null)
        {
            return false;
        }

        // Content-less messages skip the payload check and validate only the envelope, with no
        // ValidationContext.
        if (internalMessage is UnifiedMessage<ContentLessMessage>)
        {
            return ValidateIMessageValidator(internalMessage);
        }

        var validationContext = new ValidationContext(internalMessage);

        // The && short-circuits, so the payload is validated only if the envelope passed; a
        // payload that is not an IMessageValidator arrives as null and yields false.
        return ValidateIMessageValidator(internalMessage) &&
               ValidateIMessageValidator(originalMessage as IMessageValidator, validationContext);
    }

    private bool ValidateIMessageValidator<T>(T message, ValidationContext validationContext = null) where T : IMessageValidator
    {
        if (message is null)
        {
            return false;
        }

        // ToList enumerates the results once so the same errors are both logged and counted; the
        // method returns true only when the list is empty.
        var validate = message.Validate(validationContext).ToList();

        validate.ForEach(x => _logger.LogError(
            "On {Method}: {ErrorMessage}",
            nameof(ProcessMessage),
            x.ErrorMessage));

        return !validate.Any();
    }
}
