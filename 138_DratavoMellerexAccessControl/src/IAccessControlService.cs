/*
 * Defines two access contracts for chat features and support queues. The first returns an
 * AccessControlResult that separates user permission from the account feature flag. The second
 * answers with plain booleans and adds feature-flag and allowed-queue lookups.
 */
using System;
using System.Threading.Tasks;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.AccessControl.Configurations;

namespace Dratavo.Mellerex.AccessControl
{
    public interface IAccessControlService
    {
        Task<AccessControlResult> CheckAccess(CommonUserEntity user, string chatFeature);

        Task<AccessControlResult> CheckAccess(Guid userId, string chatFeature);

        /// <summary>
        /// Returns a plain bool, not an AccessControlResult.
        /// </summary>
        Task<bool> CheckSupportQueueAccess(CommonUserEntity user, int queueId);
    }

    public interface IExternalAccessControlService
    {
        Task<bool> IsAllowed(CommonUserEntity user, string chatFeature);

        Task<bool> IsAllowed(Guid userId, string chatFeature);

        Task<bool> IsSupportQueueAllowed(CommonUserEntity user, int queueId);

        /// <summary>
        /// Looked up by an external id string rather than a user entity or Guid.
        /// </summary>
        Task<System.Collections.Generic.IList<int>> GetAllowedSupportQueues(string externalId);

        Task<bool> IsFeatureEnabled(string chatFeature);
    }
}
