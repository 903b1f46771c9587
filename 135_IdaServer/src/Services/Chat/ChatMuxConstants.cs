namespace Ida.Server.Services.Chat
{
    /// <summary>
    /// This class contains constants used by the chat mux framework for the LANDANIX to intercept and processes chat messages
    /// </summary>
    static class ChatMuxConstants
    {
        /// <summary>
        /// Chat Mux destination. 
        /// </summary>
        public const string ChatDestination = "net.dratavo.dorriro.chat";

        /// <summary>
        /// Marker for the beginning of the binary protocol message.
        /// </summary>
        public const byte BinaryProtocolMagicNumber = 66;
    }
}
