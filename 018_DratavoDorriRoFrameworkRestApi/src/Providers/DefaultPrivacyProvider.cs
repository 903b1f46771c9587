namespace Dratavo.DorriRo.Framework.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Dratavo.DorriRo.Framework.Client.Models;

    /// <summary>
    /// The privacy provider of a service that keeps no personal data of its own: there is nothing
    /// to replace or purge, so every request succeeds.
    /// </summary>
    public class DefaultPrivacyProvider : IBasicPrivacyProvider
    {
        public Task<ResultModel> ReplaceUser(Guid fromUserId, Guid toUserId)
        {
            return Task.FromResult(new ResultModel { Success = true, Reasons = new List<string>() });
        }

        public Task<ResultModel> PurgeTicket(string ticketId)
        {
            return Task.FromResult(new ResultModel { Success = true, Reasons = new List<string>() });
        }
    }
}
