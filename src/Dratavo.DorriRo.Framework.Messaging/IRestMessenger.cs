using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Client.Models;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// Sends a message to the messengers of one host over REST.
    /// </summary>
    public interface IRestMessenger
    {
        Task<ResponseStatus> SendAsync(IMessage message, HostModel host);
    }
}
