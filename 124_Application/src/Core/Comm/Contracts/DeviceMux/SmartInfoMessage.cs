/*
 * Defines a SmartInfo exchange whose outgoing and incoming payloads differ. Writing sends version
 * code, device id, offset, input JSON, package name and time. Reading takes back a status, a
 * package name and an optional output JSON.
 */
using Application.Core.Comm.Abstractions;
using MediatR;
using Dratavo.Comm.Protocol;

namespace Application.Core.Comm.Contracts.DeviceMux;

public sealed class SmartInfoMessage() : BaseDorriRoMessage(BaseDorriRoMsgKind.SMART_INFO_MSG)
{
    public string DeviceId { get; set; } = "";
    public string InputJson { get; set; } = "";
    public string PackageName { get; set; } = "";
    public long Time { get; set; }
    public int Offset { get; set; }
    public long VersionCode { get; set; }
    public int Status { get; set; }
    public string OutputJson { get; set; } = "";

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(VersionCode);
        writer.Write(DeviceId);
        // Offset goes out as a 16-bit value, so only the low 16 bits of the int are written.
        writer.Write((short)Offset);
        writer.Write(InputJson);
        writer.Write(PackageName);
        writer.Write(Time);
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        Status = reader.ReadInt32();
        PackageName = reader.ReadString();
        // An empty package name means no output JSON follows in the stream, so OutputJson keeps
        // its previous value.
        if (PackageName != "")
            OutputJson = reader.ReadString();
    }

    public override async void Process()
    {
        await ServiceLocator.Sender.Send(new SmartInfoMessageReceivedCommand(this));
    }
}
