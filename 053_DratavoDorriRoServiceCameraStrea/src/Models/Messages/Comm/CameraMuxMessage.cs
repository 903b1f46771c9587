/*
 * Wraps one camera mux sub-message in a CameraMux protocol message, carrying it as a single JSON
 * string. Deserializing reads the string back and lets the typ discriminator choose the concrete
 * sub-message class.
 */
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;

namespace Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm;

public class CameraMuxMessage : Message
{
    public CameraMuxSubMessage MuxSubMessage { get; set; }

    public CameraMuxMessage() : base((int)MessageType.CameraMux)
    {
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        string json = CameraMuxSubMessage.ToJson(MuxSubMessage);
        writer.WriteDratavoString(json);
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        string json = reader.ReadDratavoString();
        MuxSubMessage = CameraMuxSubMessage.FromJson(json);
    }
}
