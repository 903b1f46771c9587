using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DataTypes.Messages
{
    /// <summary>
    /// Opens a tunnel to a host reachable from a device; it passes between console, server and
    /// device, each step raising <see cref="Stage"/>, and a negative stage reports a refusal.
    /// </summary>
    public class StartTunnellingMsg : Message
    {
        public StartTunnellingMsg()
            : base((int)MessageType.StartTunnelling)
        {
        }

        [MessageLog]
        public int Stage { get; set; }

        [MessageLog]
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the address the device connects the tunnel to.
        /// </summary>
        [MessageLog]
        public string Host { get; set; }

        public string UserName { get; set; }

        public string Token { get; set; }

        [MessageLog]
        public int TunnelSessionId { get; set; }

        public bool Ssl { get; set; }

        public bool Ssh { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(Stage);
            writer.WriteDratavoString(DeviceId);
            writer.WriteDratavoString(Host);
            writer.WriteDratavoString(UserName);
            writer.WriteDratavoString(Token);
            writer.Write(TunnelSessionId);
            writer.Write(Ssl);
            writer.Write(Ssh);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Stage = reader.ReadInt32();
            DeviceId = reader.ReadDratavoString();
            Host = reader.ReadDratavoString();
            UserName = reader.ReadDratavoString();
            Token = reader.ReadDratavoString();
            TunnelSessionId = reader.ReadInt32();
            Ssl = reader.ReadBoolean();
            Ssh = reader.ReadBoolean();
        }
    }
}
