/*
 * Declares one step that inspects a message header, returning a bool and passing any resulting
 * internal message through the out argument.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface IUnifiedMessageProcessor
{
    bool ProcessMessage(UnifiedMessageHeader message, out IUnifiedMessage internalMessage);
}
