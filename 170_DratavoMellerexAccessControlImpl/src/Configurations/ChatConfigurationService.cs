namespace Dratavo.DorriRo.LiveSupport.AccessControl.Implementation.Configurations;

using System;
using System.Threading.Tasks;
using global::Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.Core;
using Share.Interfaces;
using Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;

public class ChatConfigurationService : IChatConfigurationService
{
    private readonly IMemoryCacheWrapper memoryCache;

    private readonly IMessagingService messagingService;

    private readonly Func<Task<ChatConfiguration>> loadConfigurationFunc;

    private readonly TimeSpan memoryCacheExpirationTime;

    public ChatConfigurationService(IMemoryCacheWrapper memoryCacheWrapper, IMessagingService messagingService, Func<Task<ChatConfiguration>> loadConfigurationFunc)
    {
        this.memoryCache = memoryCacheWrapper;
        this.messagingService = messagingService;
        this.loadConfigurationFunc = loadConfigurationFunc;

        // The expiration time is set to 50 minutes to align with the cache refresh interval on client applications.
        //
        // Client applications, along with Azure Functions, can access the configuration.
        // To meet the PDM refresh token expiration time of 60 minutes, client applications refresh their cache every 55 minutes.
        //
        // By setting the memory cache expiration to 50 minutes, we allow a 5-minute buffer for client apps to renew their tokens and refresh their cache before the server‑side memory cache expires.
        this.memoryCacheExpirationTime = TimeSpan.FromMinutes(50);
    }

    public async Task<ChatConfiguration> GetConfiguration()
    {
        return await this.memoryCache.GetOrCreateAsync(
                   "ChatConfiguration",
                   async entry =>
                   {
                       entry.AbsoluteExpirationRelativeToNow = this.memoryCacheExpirationTime;

                       return await this.loadConfigurationFunc();
                   });
    }

    public async Task UpdateConfiguration(ChatConfiguration configuration)
    {
        if (configuration == null)
        {
            throw new ArgumentNullException(nameof(configuration));
        }

        // Broadcasting the configuration change across all instances of the MELLEREX cluster to ensure consistency
        await this.messagingService.PublishAsync(
            new ChatConfigurationChangedEvent
            {
                IsAdhocEnabled = configuration.IsAdhocEnabled,
                IsSupportRequestEnabled = configuration.IsSupportRequestEnabled,
            });
    }

    public void UpdateLocalConfiguration(ChatConfiguration configuration)
    {
        this.memoryCache.SetValue("ChatConfiguration", configuration, this.memoryCacheExpirationTime);
    }
}
