/*
 * Sends a batch of MP4 containers for one stream in binary form. The stream id goes first as one
 * byte, then the container count, then each container's encoding byte, data blob and id.
 */
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm;

public class ContainerMessage : Message
{
    public int StreamId { get; init; }
    public List<Mp4Container> Containers { get; init; } = null!;

    public ContainerMessage() : base((int)MessageType.Container)
    {
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        // Only the low 8 bits of StreamId are written, so ids must stay within 0..255.
        writer.Write((byte)StreamId);

        writer.Write7BitEncodedInt(Containers.Count);
        foreach (Mp4Container container in Containers)
        {
            writer.Write((byte)container.Encoding);
            writer.WriteBlob(container.Data);
            writer.Write7BitEncodedInt(container.ContainerId);
        }
    }
}
