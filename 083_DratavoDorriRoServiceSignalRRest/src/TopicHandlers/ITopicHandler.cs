using System.Threading.Tasks;

using Dratavo.DorriRo.Service.Contracts.SignalR;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers
{
    /// <summary>
    /// Provides methods to handle messages for a specific topic.
    /// </summary>
    public interface ITopicHandler
    {
        /// <summary>
        /// Handle a message for a topic.
        /// </summary>
        /// <typeparam name="T">
        /// The type of message to handle.
        /// </typeparam>
        /// <param name="message">
        /// The message to handle.
        /// </param>
        /// <returns>
        /// True if the message has been handled, otherwise false.
        /// </returns>
        bool HandleMessage<T>(T message);

        /// <summary>
        /// Subscribe to a topic.
        /// </summary>
        /// <param name="connectionId">The connection identifier of the client.</param>
        /// <param name="topicDescriptor">The topic descriptor.</param>
        /// <returns>
        /// True if there was no problem subscribing to the topic, otherwise false.
        /// </returns>
        Task<bool> SubscribeTopic(string connectionId, TopicDescriptor topicDescriptor);

        /// <summary>
        /// Unsubscribe to a topic.
        /// </summary>
        /// <param name="connectionId">The connection identifier of the client.</param>
        /// <param name="topicDescriptor">The topic descriptor.</param>
        /// <returns>
        /// True if there was no problem unsubscribing to the topic, otherwise false.
        /// </returns>
        Task<bool> UnsubscribeTopic(string connectionId, TopicDescriptor topicDescriptor);
    }
}
