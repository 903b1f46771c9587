using System;
using System.Threading.Tasks;

namespace SolvaVik.Interfaces
{
    public interface IChatPipeServer
    {
        // Event to notify when a message is received from the agent
        event EventHandler<string> AgentMessageRecievedEvent;
        /// <summary>
        /// Raised on connect and disconnect; read IsConnected for the new state.
        /// </summary>
        event EventHandler AgentConnectionStatusChangedEvent;
        /// <summary>
        /// True while a client is connected to the server
        /// </summary>
        bool IsConnected { get; set; }

        /// <summary>
        /// Starts the PipeServer to listen for incoming connections.
        /// </summary>
        /// <returns>IAsyncResult</returns>
        IAsyncResult Start();

        /// <summary>
        /// Stops the PipeServer and releases all resources.
        /// </summary>
        /// <returns>ValueTask</returns>
        ValueTask Stop();
        /// <summary>
        /// Sends a message to the Server.
        /// </summary>
        /// <returns>Task</returns>
        Task Send<T>(T msg);
    }
}
