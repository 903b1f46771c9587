/*
 * Declares the entry points for call setup: handling a create request and a cancel message
 * received on a connection, and reacting when a connection leaves.
 */
using System.Threading.Tasks;
using Dratavo.Mellerex.SignalingService.Common.Model;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call;

namespace Dratavo.Mellerex.CallService.Implementation.Interfaces
{
    public interface ICallCreatorService
    {
        Task HandleCallCreateMessage(ConnectionMessage<CallCreateRequestMessage> request);

        Task HandleCallCancelMessage(ConnectionMessage<CallCancelMessage> request);

        Task HandleUserLeft(ConnectionLeftEntity connectionLeftEntity);
    }
}
