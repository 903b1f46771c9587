using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Asks a server to answer; the reply carries the server name.
    /// </summary>
    public class PingServerMsg : Message
    {
        public PingServerMsg()
            : base((int)MessageType.PingServer)
        {
        }

        [MessageLog]
        public string ServerName { get; set; }

        public override void Clear()
        {
            base.Clear();
            ServerName = null;
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.WriteDratavoString(ServerName);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            ServerName = reader.ReadDratavoString();
        }
    }
}
