/*
 * Turns a received pulse message into a MediatR notification, published through the service
 * locator when the message is processed.
 */
using Application.Core.Comm.Abstractions;
using MediatR;


namespace Application.Core.Comm.Contracts.CommPulse;

public sealed class CommPulseMessage() : Abstractions.BaseDorriRoMessage(BaseDorriRoMsgKind.PULSE_MSG)
{
    public override async void Process()
    {
        await ServiceLocator.Publisher.Publish(new CommPulseMessageReceivedEvent());
    }
}
