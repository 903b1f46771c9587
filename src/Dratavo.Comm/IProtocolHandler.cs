namespace Dratavo.Comm
{
    /// <summary>
    /// Reads the frames that arrive on the links of a configuration.
    /// </summary>
    public interface IProtocolHandler
    {
        void OnConnected(IConnection connection);

        void OnClosed(IConnection connection);

        /// <summary>
        /// Handles one received frame; false tells the link the data was not understood, and the
        /// link is then closed.
        /// </summary>
        bool Process(IConnection connection, Stream stream);
    }
}
