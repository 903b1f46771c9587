namespace Dratavo.Mellerex.Share.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.Mellerex.Share.Model.UniversalMessages;

    /// <summary>
    /// Interface for SignalingMessageService. Provides methods to send messages to peers.
    /// </summary>
    public interface ISignalingMessageService
    {
        /// <summary>
        /// Sends a notification to a specified set of peers.
        /// </summary>
        /// <typeparam name="T">The type of the message body. Must be a subclass of <see cref="RequestBody"/>.</typeparam>
        /// <param name="messageType">The type of the message to be sent.</param>
        /// <param name="userIds">A collection of user IDs representing the peers to receive the event.</param>
        /// <param name="body">An optional event notification body.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task SendEventToPeersAsyncByUserId<T>(string messageType, IEnumerable<Guid> userIds, T? body = null) where T : RequestBody;

        /// <summary>
        /// Sends a message to all peers.
        /// </summary>
        /// <typeparam name="T">The type of the message body. Must be a subclass of <see cref="RequestBody"/>.</typeparam>
        /// <param name="messageType">The type of the message to be sent.</param>
        /// <param name="body">An optional event notification body.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task SendEventToPeersAsync<T>(string messageType, T? body = null) where T : RequestBody;
    }
}
