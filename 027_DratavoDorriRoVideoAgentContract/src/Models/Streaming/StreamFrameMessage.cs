/*
 * Binary protocol message that carries one encoded video frame and passes message type 250 to the
 * base constructor. The fields are written in a fixed order: Id, StreamId, the encoding as one
 * byte, then the frame bytes as a blob. Deserialization reads them back in that same order, so the
 * two methods must change together.
 */
using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

public sealed class StreamFrameMessage : Message
{
    public StreamFrameMessage() : base(250)
    {
    }

    public uint Id { get; set; }

    public byte StreamId { get; set; }

    public FrameEncoding Encoding { get; set; }

    public ReadOnlyMemory<byte>? Data { get; set; }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        ArgumentNullException.ThrowIfNull(writer);
        writer.Write(Id);
        writer.Write(StreamId);
        writer.Write((byte) Encoding);
        // Data must be non-null here, because calling Value on a null nullable throws
        // InvalidOperationException.
        writer.WriteBlob(Data!.Value.Span);
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        ArgumentNullException.ThrowIfNull(reader);
        Id = reader.ReadUInt32();
        StreamId = reader.ReadByte();
        Encoding = (FrameEncoding) reader.ReadByte();
        Data = reader.ReadBlob();
    }
}
