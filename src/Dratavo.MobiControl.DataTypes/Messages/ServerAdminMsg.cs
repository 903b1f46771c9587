using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// An administration command of a manager to a server.
    /// </summary>
    public class ServerAdminMsg : Message
    {
        public ServerAdminMsg()
            : base((int)MessageType.ServerAdmin)
        {
        }

        [MessageLog]
        public ServerAdminType Command { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write((int)Command);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Command = (ServerAdminType)reader.ReadInt32();
        }
    }
}
