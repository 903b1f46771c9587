/*
 * Call message that may carry a session description and checks its type against the message kind:
 * offers in requests, answers in responses, none in events. The check reads the kind from the
 * enclosing unified message passed in as the validation context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.Share.Model.WebRtc;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared
{
    public class MediaTransferMessage : CallMessage
    {
        public virtual RTCSessionDescription MediaDescription { get; set; }

        /// <summary>
        /// Iterator: nothing runs, and no exception is thrown, until the result is enumerated. Base
        /// errors come first, then at most one media description error.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext parentContext = null)
        {
            var errors = base.Validate(parentContext);

            foreach (ValidationResult error in errors)
            {
                yield return error;
            }

            // Without a description there is nothing to check, so no context is needed.
            if (MediaDescription == null) { yield break; }

            // as this is a unified validation method, we need to get the type of message and its `MessageType`:
            if (parentContext?.ObjectInstance is not IUnifiedMessage message || message.OriginalMessage == null)
            {
                // Reached only when a description is present and the context object is not an
                // IUnifiedMessage with an OriginalMessage.
                throw new InvalidOperationException("parentContext invalid"); // this is a validation class error
            }

            switch (message.OriginalMessage.MessageType)
            {
                // Comparisons ignore case, so "Offer" passes; a Response whose type is "offer"
                // yields one error naming MediaDescription and MessageType.
                case MessageType.Request:
                    if (!string.Equals(MediaDescription.Type, "offer", StringComparison.OrdinalIgnoreCase))
                    {
                        yield return new ValidationResult(
                            $"Request with MediaDescription is invalid - Expected offer but got {MediaDescription.Type} instead",
                            new[] { nameof(MediaDescription), nameof(MessageType) });
                    }
                    break;
                case MessageType.Response:
                    if (!(string.Equals(MediaDescription.Type, "answer", StringComparison.OrdinalIgnoreCase)
                          || string.Equals(MediaDescription.Type, "pranswer", StringComparison.OrdinalIgnoreCase)))
                    {
                        yield return new ValidationResult(
                            $"Response with MediaDescription is invalid - Expected answer/pranswer but got {MediaDescription.Type} instead",
                            new[] { nameof(MediaDescription), nameof(MessageType) });
                    }
                    break;
                // Events may not carry a description at all, so any type yields an error.
                case MessageType.Event:
                    yield return new ValidationResult("Invalid Media Description type: Type", new[] { nameof(MediaDescription), nameof(MessageType) });
                    break;
                // Other message types pass unchecked.
                default:
                    break;
            }
        }
    }
}
