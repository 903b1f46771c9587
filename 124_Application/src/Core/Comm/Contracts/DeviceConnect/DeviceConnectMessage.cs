/*
 * Carries the device connect exchange. Its payload is a server URL, a JSON string and a device id,
 * and processing hands the JSON to the connect command handler.
 */
using Application.Core.Comm.Abstractions;
using MediatR;
using Dratavo.Comm.Protocol;

namespace Application.Core.Comm.Contracts.DeviceConnect;

public sealed class DeviceConnectMessage() : BaseDorriRoMessage(BaseDorriRoMsgKind.DEVICE_CONNECT_MSG)
{
    public string JsonString { get; set; }
    public string DeviceId { get; set; } = "";
    string? ServerUrl { get; set; } = "";

    /// <summary>
    /// Read order must match the write order in SerializePayload, because the strings are consumed
    /// one after another from the stream after the base fields.
    /// </summary>
    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        ServerUrl = reader.ReadDratavoString();
        JsonString = reader.ReadDratavoString();
        DeviceId = reader.ReadDratavoString();
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(ServerUrl);
        writer.Write(JsonString);
        writer.Write(DeviceId);
    }

    public override async void Process()
    {
        await ServiceLocator.Sender.Send(new DeviceConnectMessageReceivedCommand(JsonString));
    }
}
