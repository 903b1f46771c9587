using System.Threading.Tasks;

using Dratavo.Api.Metadata;
using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// The RestMessageController of a host's system service, which hands a message to the
    /// messengers of that host (<see cref="IMessengerRegistry.HandleMessage"/>).
    /// </summary>
    [ServiceClient("system")]
    [RoutePrefix("messages")]
    public interface IRestMessageService : IBasicConnection
    {
        [HttpPost]
        Task<ResponseStatus> SendMessage([FromBody] Message<object> message);
    }
}
