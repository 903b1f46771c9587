/*
 * Does nothing for chat mux traffic: it registers no listeners and completes disconnection
 * handling at once.
 */
using Ida.Server;
using System.Threading.Tasks;

namespace Ida.Server.Services.Chat
{
    internal sealed class DummyChatMuxMessageService : IChatMuxMessageService
    {
        public void ListenToChatMuxMessage()
        {
        }

        public Task OnConnectionClosed(DeviceContext connection)
        {
            return Task.CompletedTask;
        }
    }
}
