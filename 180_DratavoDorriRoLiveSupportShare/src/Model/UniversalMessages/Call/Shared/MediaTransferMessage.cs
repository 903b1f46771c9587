/*
 * Checks that a call message's session description matches the direction of the message carrying
 * it: a request must hold an offer, and a response an answer or pranswer. Base results are passed
 * through first, then the description type is checked against the MessageType of the wrapper's
 * OriginalMessage taken from the validation context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

public class MediaTransferMessage : CallMessage
{
    public virtual RTCSessionDescription MediaDescription { get; set; }

    public override IEnumerable<ValidationResult> Validate(ValidationContext parentContext = null)
    {
        var baseResults = base.Validate(parentContext);
        foreach (var result in baseResults)
        {
            yield return result;
        }

        // With no description there is nothing to match, so only the base results are returned.
        if (MediaDescription == null)
            yield break;
        
        // The message type lives on the wrapper, so the context object must be an IUnifiedMessage
        // with an OriginalMessage; otherwise this throws while the results are enumerated, not
        // when Validate is called.
        if (parentContext is not { ObjectInstance: IUnifiedMessage { OriginalMessage: not null } messageWrapper })
            throw new InvalidOperationException("parentContext invalid");

        // Type comparisons ignore case, so a type of "Offer" on a request passes.
        switch (messageWrapper.OriginalMessage.MessageType)
        {
            case MessageType.Request when string.Equals(MediaDescription.Type, "offer", StringComparison.OrdinalIgnoreCase):
                yield break;
            case MessageType.Request:
                yield return new ValidationResult($"Request with MediaDescription is invalid - Expected offer but got {MediaDescription.Type} instead", new[]{"MediaDescription", "MessageType"});
                yield break;
            case MessageType.Response when string.Equals(MediaDescription.Type, "answer", StringComparison.OrdinalIgnoreCase):
            case MessageType.Response when string.Equals(MediaDescription.Type, "pranswer", StringComparison.OrdinalIgnoreCase):
                yield break;
            case MessageType.Response:
                yield return new ValidationResult($"Response with MediaDescription is invalid - Expected answer/pranswer but got {MediaDescription.Type} instead", new[]{"MediaDescription", "MessageType"});
                yield break;
            // Events fall out of the switch to the final error, so any event carrying a
            // description fails, while unlisted message types yield nothing.
            case MessageType.Event:
                break;
            default:
                yield break;
        }
        
        yield return new ValidationResult("Invalid Media Description type: Type", new[]{"MediaDescription", "MessageType"});
        
    }
}
