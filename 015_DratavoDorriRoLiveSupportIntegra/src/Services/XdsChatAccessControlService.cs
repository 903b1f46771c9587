/*
 * Decides chat access for users by mapping chat feature names to permission feature lists and
 * asking the framework access control service. It also reports which chat features are switched on
 * in chat configuration. System administrators pass user checks without a permission lookup. Other
 * users are identified by parsing their external id as a Guid, and an id that fails to parse means
 * no access. Support queue access is checked per queue as a resource. IsAllowed by Guid and
 * IsFeatureEnabled accept only "ChatCore", "ChatAdhoc" and "SupportRequest".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using IAccessControlService = Dratavo.DorriRo.Framework.Security.UserAccessControl.IAccessControlService;

namespace Dratavo.DorriRo.LiveSupport.Integration.Xds.Services
{
    internal class XdsChatAccessControlService : IExternalAccessControlService
    {
        /// <summary>
        /// Permission feature names passed to the access check for the "ChatCore" and
        /// "SupportRequest" chat features.
        /// </summary>
        private static readonly string[] ChatCoreFeatures = { "AccessChat", "AccessSupportRequest" };
        private static readonly string[] SupportRequestFeatures = { "AccessSupportRequest" };

        private readonly IAccessControlService _dorriroAccessContolService;
        private readonly IXSightRoleService _dorriroRoleService;
        private readonly IChatConfigurationService _chatConfigurationService;

        public XdsChatAccessControlService(
            IAccessControlService dorriroAccessContolService,
            IXSightRoleService dorriroRoleService,
            IChatConfigurationService chatConfigurationService)
        {
            _dorriroAccessContolService = dorriroAccessContolService;
            _dorriroRoleService = dorriroRoleService;
            _chatConfigurationService = chatConfigurationService;
        }

        public async Task<bool> IsAllowed(CommonUserEntity user, string chatFeature)
        {
            // The Guid overload is reached only for non-admin users whose external id parses.
            // Otherwise the result is false without calling the access control service.
            return user.IsSystemAdmin() || (Guid.TryParse(user?.ExternalId, out var userId) && await IsAllowed(userId, chatFeature));
        }

        public async Task<bool> IsAllowed(Guid userId, string chatFeature)
        {
            // Any other chat feature name throws InvalidOperationException instead of returning
            // false.
            string[] features = chatFeature switch
            {
                "ChatCore" => ChatCoreFeatures,
                "ChatAdhoc" => new[] { "AccessChat" },
                "SupportRequest" => SupportRequestFeatures,
                _ => throw new InvalidOperationException("Unknown chat feature: " + chatFeature),
            };

            return await _dorriroAccessContolService.IsUserAllowed(userId, features);
        }

        public async Task<bool> IsSupportQueueAllowed(CommonUserEntity user, int queueId)
        {
            if(user.IsSystemAdmin())
            {
                return true;
            }

            if (!Guid.TryParse(user?.ExternalId, out var userId))
            {
                return false;
            }

            // The queue id is passed as the resource id of a Queue resource, checked against the
            // "AccessSupportQueue" feature.
            return await _dorriroAccessContolService.IsUserAllowedFeature(userId, ResourceType.Queue, queueId, new[] { "AccessSupportQueue" });
        }

        public async Task<IList<int>> GetAllowedSupportQueues(string externalId)
        {
            if(!Guid.TryParse(externalId, out var userId))
            {
                // A non-Guid external id yields null rather than an empty list, so callers must
                // handle both.
                return null;
            }

            var queues = await _dorriroRoleService.GetResourcesPermissionsByUserId(userId, ResourceType.Queue);
            // Resource ids are returned in the order the role service gives them, without removing
            // duplicates.
            return queues.Select(x => x.ResourceId).ToList();
        }

        public async Task<bool> IsFeatureEnabled(string chatFeature)
        {
            var config = await _chatConfigurationService.GetConfiguration();
            // A missing configuration returns false before the name is examined. An unknown
            // feature name only throws when a configuration exists.
            if(config == null)
            {
                return false;
            }

            return chatFeature switch
            {
                "ChatCore" => config.IsChatCoreEnabled,
                "ChatAdhoc" => config.IsAdhocEnabled,
                "SupportRequest" => config.IsSupportRequestEnabled,
                _ => throw new InvalidOperationException("Unknown chat feature: " + chatFeature),
            };
        }
    }
}
