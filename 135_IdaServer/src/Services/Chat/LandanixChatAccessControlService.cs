/*
 * Answers chat access checks with fixed results and reads feature switches from the chat
 * configuration service.
 */
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ida.Server.Services.Chat
{
    internal sealed class LandanixChatAccessControlService(
        IChatConfigurationService chatConfigurationService) : IExternalAccessControlService
    {
        public Task<bool> IsAllowed(CommonUserEntity user, string chatFeature)
        {
            // Every user gets every chat feature, whether given as an entity or as an id.
            return Task.FromResult(true);
        }

        public Task<bool> IsAllowed(Guid userId, string chatFeature)
        {
            return Task.FromResult(true);
        }

        public Task<bool> IsSupportQueueAllowed(CommonUserEntity user, int queueId)
        {
            // Every support queue check answers false, and the list of allowed queues is always
            // empty, whatever the input.
            return Task.FromResult(false);
        }

        public Task<IList<int>> GetAllowedSupportQueues(string externalId)
        {
            return Task.FromResult<IList<int>>([]);
        }

        public async Task<bool> IsFeatureEnabled(string chatFeature)
        {
            ChatConfiguration? configuration = await chatConfigurationService.GetConfiguration();

            // A missing configuration disables every feature. A feature name other than the three
            // listed throws InvalidOperationException instead of returning false.
            if (configuration == null)
            {
                return false;
            }

            return chatFeature switch
            {
                "ChatCore" => configuration.IsChatCoreEnabled,
                "ChatAdhoc" => configuration.IsAdhocEnabled,
                "SupportRequest" => configuration.IsSupportRequestEnabled,
                _ => throw new InvalidOperationException($"Unknown chat feature: {chatFeature}")
            };
        }
    }
}
