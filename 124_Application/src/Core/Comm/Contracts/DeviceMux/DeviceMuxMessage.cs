using Application.Core.Comm.Abstractions;
using Application.Core.XacBus;
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;

namespace Application.Core.Comm.Contracts.DeviceMux;

/// <summary>
/// Two-way envelope: a one-byte kind followed by a string payload, whose format depends on the
/// kind.
/// </summary>
public sealed class DeviceMuxMessage : BaseDorriRoMessage
{
    public DeviceMuxMessageKind MessageType { get; set; }
    public DeviceMuxPayload Payload { get; set; }

    public DeviceMuxMessage() : base(BaseDorriRoMsgKind.DEVICE_MUX_MSG) { }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        MessageType = (DeviceMuxMessageKind)reader.ReadByte();
        Payload = new DeviceMuxPayload(reader.ReadDratavoString());
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write((byte)MessageType);
        writer.Write(Payload.Value);
    }

    /// <summary>
    /// Static, so mux messages are handled one at a time across all instances, in the order they
    /// take the semaphore.
    /// </summary>
    private static readonly SemaphoreSlim Sem = new(1, 1);

    public override async void Process()
    {
        await Sem.WaitAsync(CancellationToken.None);
        try
        {
            await ServiceLocator.Sender.Send(new DeviceMuxMessageReceivedCommand(this));
        }
        finally
        {
            Sem.Release();
        }
    }
}

public record DeviceMuxMessageReceivedCommand(DeviceMuxMessage Message) : IRequest
{
    private sealed class Handler(
        ILogger<Handler> logger,
        ILiveViewMessageHandler liveViewMessageHandler,
        IConfigSyncMessageHandler configSyncMessageHandler,
        ISender sender,
        IFmdMessageHandler fmdMessageHandler) : IRequestHandler<DeviceMuxMessageReceivedCommand>
    {
        public async Task Handle(DeviceMuxMessageReceivedCommand request,
            CancellationToken token)
        {
            // An undefined kind is logged and then matches no case, so nothing more is done with
            // it.
            if (!Enum.IsDefined(request.Message.MessageType))
            {
                logger.LogError("Received mux message of unknown kind: {Type}",
                    request.Message.MessageType);
            }
            else
            {
                logger.LogInformation("Received mux message kind: {Type}",
                    request.Message.MessageType);
            }


            switch (request.Message.MessageType)
            {
                case DeviceMuxMessageKind.DEVICE_REBALANCE_MSG:
                    await sender.Send(new SetDeviceRebalanceCommand
                        (request.Message.Payload), token);
                    // The rebalance message is echoed back to its sender only after the new
                    // priorities have been registered.
                    request.Message.Connection.SendReply(request.Message);
                    break;
                case DeviceMuxMessageKind.LIVE_VIEW_MSG:
                    await liveViewMessageHandler.HandleMessage(request.Message.Payload);
                    break;
                case DeviceMuxMessageKind.CONFIG_SYNC_MSG:
                    await configSyncMessageHandler.HandleMessage(request.Message);
                    break;
                case DeviceMuxMessageKind.MELLEREX_CONNECT_MSG:
                    await sender.Send(new SendWakeUpCommand(), token);
                    break;
                case DeviceMuxMessageKind.WATCHLIST_MSG:
                    logger.LogInformation("Watchlist evaluation succeeded in server");
                    break;
                case DeviceMuxMessageKind.FD_MSG:
                    await fmdMessageHandler.HandleMessage(request.Message.Payload);
                    break;
            }
        }
    }
}
