/*
 * Base for protocol messages tagged with a message kind, whose payload starts with a one-byte Id
 * written and read at the same position.
 */
using Dratavo.Comm.Protocol;

namespace Application.Core.Comm.Abstractions;

public abstract class BaseDorriRoMessage(BaseDorriRoMsgKind messageId) : Message((int)messageId)
{
    public byte Id { get; set; }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        writer.Write(Id);
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        Id = reader.ReadByte();
    }
}
