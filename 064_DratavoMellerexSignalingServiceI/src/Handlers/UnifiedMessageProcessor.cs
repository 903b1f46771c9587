/*
 * Turns a received header into a typed message and accepts it only if it passes validation. The
 * serializer is called once and returns both the message envelope and its content object. Messages
 * of type UnifiedMessage<ContentLessMessage> are checked on the envelope alone. All other messages
 * must pass both the envelope check and the content check. Any failure or exception gives false,
 * and validation errors are logged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Implementation.Handlers
{
    using Common.Interfaces;
    public class UnifiedMessageProcessor : IUnifiedMessageProcessor
    {
        private readonly ILogger<UnifiedMessageProcessor> _logger;
        private readonly IUnifiedMessageSerializer _serializer;

        public UnifiedMessageProcessor(ILogger<UnifiedMessageProcessor> logger, IUnifiedMessageSerializer unifiedMessageSerializer)
        {
            _logger = logger;
            _serializer = unifiedMessageSerializer;
        }

        public bool ProcessMessage(UnifiedMessageHeader message, out IUnifiedMessage? internalMessage)
        {
            // The out value must be assigned before the try so the catch path compiles; if
            // validation throws after deserializing, it may still hold the deserialized message.
            internalMessage = null;
            try
            {
                return this.ProcessHeaderMessage(message, out internalMessage);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error while processing message");
                _logger.LogError(ex.ToString());
                return false;
            }
        }

        private bool ProcessHeaderMessage(UnifiedMessageHeader message, out IUnifiedMessage? outer)
        {
            return ProcessHijackingMessage(message, out outer);
        }

        private bool ProcessHijackingMessage(UnifiedMessageHeader message, out IUnifiedMessage? internalMessage)
        {
            object contentObj;
            internalMessage = _serializer.Deserialize(message, out contentObj);

            if (internalMessage is null)
            {
                return false;
            }

            // A content-less message has no payload to validate, so it is checked on the envelope
            // alone.
            if (internalMessage is UnifiedMessage<ContentLessMessage>)
            {
                return ValidateMessage(internalMessage);
            }

            // Validate the object
            var validationContext = new ValidationContext(internalMessage);
            // The && short-circuits, so the content is not checked if the envelope fails. Content
            // that does not implement IMessageValidator becomes null through the as cast, and that
            // fails the check. The context is built on the envelope but is passed when validating
            // the content.
            return ValidateMessage(internalMessage) && ValidateMessage(contentObj as IMessageValidator, validationContext);
        }

        private bool ValidateMessage<T>(T? message, ValidationContext? validationContext = null) where T : IMessageValidator
        {
            if (message is null)
            {
                return false;
            }

            // ToList enumerates Validate once, so the logging and the emptiness check see the same
            // results. Success means no result was returned.
            var validationResults = message.Validate(validationContext).ToList();
            foreach (var validationResult in validationResults)
            {
                _logger.LogError("On ProcessMessage: " + validationResult.ErrorMessage);
            }

            return !validationResults.Any();
        }
    }

}
