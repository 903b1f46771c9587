/*
 * Sends events and requests through the messaging layer, either to the local server or to remote
 * servers; PublishAsync names neither. Each call reports success as a boolean.
 */
namespace Dratavo.Mellerex.Share.Interfaces
{
    using System.Threading.Tasks;
    using Dratavo.Mellerex.Share.PubSub.Contract.Events;
    using Dratavo.Mellerex.Share.PubSub.Contract.Requests;
    using Dratavo.DorriRo.Chat.InterServerMessaging;

    public interface IMessagingService
    {
        Task<bool> PublishAsync<TEvent>(TEvent message) where TEvent : BaseEvent;

        Task<bool> PublishToLocalServerAsync<TEvent>(TEvent message) where TEvent : BaseEvent;

        Task<bool> PublishToRemoteServersAsync<TEvent>(TEvent message) where TEvent : BaseEvent;

        Task<bool> SendRequestToLocalServerAsync<TRequest>(TRequest message) where TRequest : BaseRequest;

        /// <summary>
        /// serverType can narrow the remote target; null leaves the server type unspecified.
        /// </summary>
        Task<bool> SendRequestToRemoteServerAsync<TRequest>(TRequest message, SignalingServerType? serverType = null) where TRequest : BaseRequest;
    }
}
