/*
 * Subclass of MuxMsg that adds a byte id property but leaves reading and processing to the base
 * class.
 */
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Application.Core.Comm.Contracts.DeviceMux;

public class MellerexMuxMsg : MuxMsg
{
    public byte id { get; set; }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
    }

    public override void Process()
    {
        base.Process();
    }
}
