namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Traffic between a tracer and the <see cref="DebugHandler"/> of the server it is attached to.
    /// </summary>
    /// <remarks>
    /// The tracer sends <see cref="DebugCommand.Start"/> with the passcode in
    /// <see cref="Message"/> and the traffic it wants in <see cref="Flags"/>, and gets the request
    /// back as Accepted or Refused; from then on it receives one <see cref="DebugCommand.Trace"/>
    /// per matching message, until it sends <see cref="DebugCommand.Stop"/> or leaves.
    /// </remarks>
    public class CommDebugMsg : Message
    {
        public const int MessageTypeId = 254;

        public CommDebugMsg()
            : base(MessageTypeId)
        {
        }

        [Flags]
        public enum DebugFlags : uint
        {
            None = 0,
            Inbound = 0x1,
            Outbound = 0x2,
            Connections = 0x4,
            LvMsgHnd = 0x10,
            WsReceived = 0x20,
            WsSent = 0x40,
            All = 0xFFFFFFFF
        }

        public enum DebugCommand : byte
        {
            Start,
            Stop,
            Accepted,
            Refused,
            Trace,
            Event,
            WebSocketData
        }

        public enum DebugSubType : byte
        {
            DebugCommon
        }

        public new DebugFlags Flags { get; set; }

        public DebugCommand Command { get; set; }

        public DebugSubType SubType { get; set; }

        /// <summary>
        /// Gets or sets the text: the passcode of a start, or the traced message or event.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the remote end point the traced traffic belongs to.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the raw traced data.
        /// </summary>
        public byte[] Data { get; set; }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write((byte)Command);
            writer.Write((uint)Flags);
            writer.Write((byte)SubType);
            writer.WriteDratavoString(Message);
            writer.WriteDratavoString(Address);
            writer.WriteBlob(Data);
        }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            Command = (DebugCommand)reader.ReadByte();
            Flags = (DebugFlags)reader.ReadUInt32();
            SubType = (DebugSubType)reader.ReadByte();
            Message = reader.ReadDratavoString();
            Address = reader.ReadDratavoString();
            Data = reader.ReadBlob();
        }
    }
}
