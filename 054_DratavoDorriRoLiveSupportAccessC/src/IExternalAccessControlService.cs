/*
 * Contract that answers access questions with plain results: whether a user may use a chat feature
 * or a support queue, which queue ids an external id may use, and whether a feature is enabled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions
{
    public interface IExternalAccessControlService
    {
        Task<bool> IsAllowed(CommonUserEntity user, string chatFeature);
        Task<bool> IsAllowed(Guid userId, string chatFeature);
        Task<bool> IsSupportQueueAllowed(CommonUserEntity user, int queueId);
        Task<IList<int>> GetAllowedSupportQueues(string externalId);
        Task<bool> IsFeatureEnabled(string chatFeature);
    }
}
