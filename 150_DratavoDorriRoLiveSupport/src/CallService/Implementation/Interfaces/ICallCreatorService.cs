/*
 * Declares the handlers for incoming signaling: call create and cancel requests, each wrapped in a
 * ConnectionMessage, and a connection leaving.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;

public interface ICallCreatorService
{
    Task HandleCallCreateMessage(ConnectionMessage<CallCreateRequestMessage> request);
    Task HandleCallCancelMessage(ConnectionMessage<CallCancelMessage> request);
    Task HandleUserLeft(ConnectionLeftEntity connectionLeftEntity);
}
