using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;

/// <summary>
///     Abstracts the handling of message acknowledgment requests.
/// </summary>
public interface IMessageAckService
{
    /// <summary>
    /// Handles an acknowledgement request on behalf of the caller and reports whether it was
    /// handled.
    /// </summary>
    Task<bool> HandleMessageAcknowledgement(MessageAckRequest request, Guid callerId);
}
