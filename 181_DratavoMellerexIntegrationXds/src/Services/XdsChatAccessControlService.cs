/*
 * Answers chat permission questions by turning chat feature names into access-control operations
 * and support queue ids into resource checks. IsAllowed and IsSupportQueueAllowed let system
 * administrators through without a lookup; everyone else needs an ExternalId that parses as a
 * GUID. IsFeatureEnabled checks only whether a feature is switched on in the chat configuration,
 * for any user. Both switches accept ChatCore, ChatAdhoc and SupportRequest, and any other name
 * throws InvalidOperationException.
 */
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.Mellerex.AccessControl;
using Dratavo.Mellerex.AccessControl.Configurations;
using Dratavo.Mellerex.Share.Model.Users;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace Dratavo.Mellerex.Integration.Xds.Services
{
    internal class XdsChatAccessControlService : IExternalAccessControlService
    {
        private readonly IAccessControlService _accessContolService;
        private readonly IXSightRoleService _dorriroRoleService;
        private readonly IChatConfigurationService _chatConfigurationService;

        /// <summary>
        /// These are the operation lists sent to the access-control service: ChatCore asks with
        /// both operations, SupportRequest with one.
        /// </summary>
        private static readonly string[] ChatCoreOrAdhoc = { "AccessChat", "AccessSupportRequest" };
        private static readonly string[] AccessSupportRequest = { "AccessSupportRequest" };

        public XdsChatAccessControlService(IAccessControlService dorriroAccessContolService, IXSightRoleService dorriroRoleService, IChatConfigurationService chatConfigurationService)
        {
            _accessContolService = dorriroAccessContolService;
            _dorriroRoleService = dorriroRoleService;
            _chatConfigurationService = chatConfigurationService;
        }
        public async Task<bool> IsAllowed(CommonUserEntity user, string chatFeature)
        {
            // Administrators short-circuit, so an unknown feature name throws only for non-admins.
            // A null ExternalId, or one that is not a GUID, gives false.
            return user.IsSystemAdmin()
                || user?.ExternalId is string userId && Guid.TryParse(userId, out var userGuid) && await IsAllowed(userGuid, chatFeature);
        }

        public async Task<bool> IsAllowed(Guid userId, string chatFeature)
        {
            var featureOperations = chatFeature switch
            {
                "ChatCore" => ChatCoreOrAdhoc,
                "ChatAdhoc" => new[] { "AccessChat" },
                "SupportRequest" => AccessSupportRequest,
                _ => throw new InvalidOperationException("Unknown chat feature: " + chatFeature)
            };
            return await _accessContolService.IsUserAllowed(userId, featureOperations);
        }

        public async Task<bool> IsSupportQueueAllowed(CommonUserEntity user, int queueId)
        {
            if (user.IsSystemAdmin())
            {
                return true;
            }

            if (user?.ExternalId is not string externalId || !Guid.TryParse(externalId, out var userId))
            {
                return false;
            }

            // Checks the one operation against this queue alone, as a SupportQueue resource whose
            // id is queueId.
            return await _accessContolService.IsUserAllowedFeature(userId, ResourceType.SupportQueue, queueId, new[] { "AccessSupportQueue" });
        }

        public async Task<IList<int>> GetAllowedSupportQueues(string externalId)
        {
            if (!Guid.TryParse(externalId, out var userId))
            {
                // Null, rather than an empty list, marks an id that is not a GUID. A user with no
                // queues gets an empty list instead.
                return null;
            }
            var resources = await _dorriroRoleService.GetResourcesPermissionsByUserId(userId, ResourceType.SupportQueue);
            // The result holds the ResourceId of each permission, in the order the role service
            // returns them.
            return resources.Select(x => x.ResourceId).ToList();
        }

        public async Task<bool> IsFeatureEnabled(string chatFeature)
        {
            var chatConfiguration = await _chatConfigurationService.GetConfiguration();
            if (chatConfiguration == null)
            {
                // A missing configuration disables every feature before the name is checked, so an
                // unknown name returns false here instead of throwing.
                return false;
            }

            return chatFeature switch
            {
                "ChatCore" => chatConfiguration.IsChatCoreEnabled,
                "ChatAdhoc" => chatConfiguration.IsAdhocEnabled,
                "SupportRequest" => chatConfiguration.IsSupportRequestEnabled,
                _ => throw new InvalidOperationException("Unknown chat feature: " + chatFeature)
            };
        }
    }
}
