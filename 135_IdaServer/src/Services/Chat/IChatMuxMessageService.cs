using System.Threading.Tasks;

namespace Ida.Server.Services.Chat
{
    /// <summary>
    /// This interface defines the contract for the chat mux service.
    /// Chat Mux is an intermidiate layer created for landanix/xds to intercept the chat messages send between device and admin
    /// and process them as needed.
    /// </summary>
    interface IChatMuxMessageService
    {
        /// <summary>
        /// Listens for any chat messages that are specifically addressed to the LANDANIX.
        /// </summary>
        void ListenToChatMuxMessage();

        /// <summary>
        /// Handles the closure of a device connection, removing any associated chat connection.
        /// </summary>
        /// <param name="deviceContext"></param>
        Task OnConnectionClosed(DeviceContext deviceContext);
    }
}
