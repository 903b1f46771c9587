/*
 * Contract for moving BaseEvent events and BaseRequest requests between signaling servers. Each
 * call yields a Task<bool>. Events can be published without a named target, to the local server
 * only, or to remote servers only. Requests go either to the local server or to a remote server.
 */
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;

namespace Dratavo.DorriRo.LiveSupport.Share.Interfaces
{
    public interface IMessagingService
    {
        Task<bool> PublishAsync<TEvent>(TEvent message)
            where TEvent : BaseEvent;

        Task<bool> PublishToLocalServerAsync<TEvent>(TEvent message)
            where TEvent : BaseEvent;

        Task<bool> PublishToRemoteServersAsync<TEvent>(TEvent message)
            where TEvent : BaseEvent;

        Task<bool> SendRequestToLocalServerAsync<TRequest>(TRequest message)
            where TRequest : BaseRequest;

        /// <summary>
        /// serverType is nullable and defaults to null, so callers may leave the remote server kind
        /// unspecified.
        /// </summary>
        Task<bool> SendRequestToRemoteServerAsync<TRequest>(TRequest message, SignalingServerType? serverType = null)
            where TRequest : BaseRequest;
    }
}
