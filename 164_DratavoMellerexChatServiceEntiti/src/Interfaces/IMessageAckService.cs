/*
 * Processes a message acknowledgement request for a caller and returns a boolean result.
 */
using Dratavo.Mellerex.ChatService.Entities.Contracts;

namespace Dratavo.Mellerex.ChatService.Entities.Interfaces;

public interface IMessageAckService
{
    Task<bool> HandleMessageAcknowledgement(MessageAckRequest request, Guid callerId);
}
