/*
 * Contract for checking a user, given as an entity or an id, against a chat feature, returning
 * both permission and feature state, or against one support queue.
 */
using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;

namespace Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions
{
    public interface IAccessControlService
    {
        Task<AccessControlResult> CheckAccess(CommonUserEntity user, string chatFeature);
        Task<AccessControlResult> CheckAccess(Guid userId, string chatFeature);
        Task<bool> CheckSupportQueueAccess(CommonUserEntity user, int queueId);
    }
}
