namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System;
    using System.Threading.Tasks;
    using Dratavo.DorriRo.Framework.Client.Models;

    /// <summary>
    /// Defines an basic instance for <see cref="IBasicPrivacyProvider"/>.
    /// </summary>
    public interface IBasicPrivacyProvider
    {
        /// <summary>
        /// Replace user from 'fromUserId' to 'toUserId'.
        /// </summary>
        /// <param name="fromUserId">From user Id.</param>
        /// <param name="toUserId">To user Id.</param>
        /// <returns>Result model.</returns>
        Task<ResultModel> ReplaceUser(Guid fromUserId, Guid toUserId);

        /// <summary>
        /// Purge a ticket with <paramref name="ticketId"/>.
        /// </summary>
        /// <param name="ticketId">Ticket id.</param>
        /// <returns>Result model.</returns>
        Task<ResultModel> PurgeTicket(string ticketId);
    }
}
