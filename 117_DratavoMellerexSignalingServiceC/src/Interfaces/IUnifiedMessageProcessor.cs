/*
 * Turns a UnifiedMessageHeader into an internal message in the Try pattern: it returns false when
 * conversion fails.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface IUnifiedMessageProcessor
{
    bool ProcessMessage(UnifiedMessageHeader message, out IUnifiedMessage internalMessage);
}
