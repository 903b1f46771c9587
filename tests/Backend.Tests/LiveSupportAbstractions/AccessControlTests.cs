using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;
using Dratavo.DorriRo.LiveSupport.AccessControl.Implementation;
using Dratavo.DorriRo.LiveSupport.AccessControl.Implementation.Handlers;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.LiveSupportAbstractions;

public class AccessControlTests
{
    private static readonly CommonUserEntity User = new() { UserId = Guid.NewGuid() };

    private static ServiceProvider Build(FakeAccessRules rules, Func<Task<ChatConfiguration>> loadConfiguration = null)
    {
        var services = new ServiceCollection();
        services.AddAccessControl();
        if (rules != null)
        {
            services.AddSingleton(rules);
            services.AddSingleton<IMemoryCacheWrapper>(new MemoryCacheWrapper(new MemoryCache(new MemoryCacheOptions())));
            services.AddSingleton<IMessagingService, FakeMessagingService>();
            services.AddChatAccessControlService<FakeExternalAccessControlService>(loadConfiguration ?? (() => Task.FromResult(new ChatConfiguration())));
        }
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task AccessNeedsBothPermissionAndSwitchedOnFeature()
    {
        var rules = new FakeAccessRules();
        rules.AllowedFeatures.Add("ChatCore");
        rules.EnabledFeatures.Add("ChatAdhoc");
        var accessControl = Build(rules).GetRequiredService<IAccessControlService>();

        var permittedButOff = await accessControl.CheckAccess(User, "ChatCore");
        var onButNotPermitted = await accessControl.CheckAccess(User.UserId, "ChatAdhoc");

        Assert.Equal((true, false, false), (permittedButOff.HasPermission, permittedButOff.IsFeatureEnabled, permittedButOff.HasAccess));
        Assert.Equal((false, true, false), (onButNotPermitted.HasPermission, onButNotPermitted.IsFeatureEnabled, onButNotPermitted.HasAccess));

        rules.EnabledFeatures.Add("ChatCore");
        Assert.True((await accessControl.CheckAccess(User, "ChatCore")).HasAccess);
    }

    [Fact]
    public async Task SupportQueueFollowsExternalRulesAndIsRefusedWithoutExternalService()
    {
        var rules = new FakeAccessRules();
        rules.AllowedQueues.Add(7);
        var accessControl = Build(rules).GetRequiredService<IAccessControlService>();
        Assert.True(await accessControl.CheckSupportQueueAccess(User, 7));
        Assert.False(await accessControl.CheckSupportQueueAccess(User, 8));

        // With no external service every feature check passes, but no queue is open.
        var standalone = Build(null).GetRequiredService<IAccessControlService>();
        Assert.True((await standalone.CheckAccess(User, "ChatCore")).HasAccess);
        Assert.False(await standalone.CheckSupportQueueAccess(User, 7));
    }

    [Fact]
    public async Task ChatConfigurationIsLoadedOnceBroadcastOnUpdateAndAppliedByListener()
    {
        var loads = 0;
        var provider = Build(new FakeAccessRules(), () =>
        {
            loads++;
            return Task.FromResult(new ChatConfiguration { IsAdhocEnabled = true });
        });
        var configurationService = provider.GetRequiredService<IChatConfigurationService>();

        Assert.True((await configurationService.GetConfiguration()).IsAdhocEnabled);
        Assert.True((await configurationService.GetConfiguration()).IsAdhocEnabled);
        Assert.Equal(1, loads);

        await configurationService.UpdateConfiguration(new ChatConfiguration { IsSupportRequestEnabled = true });
        var published = Assert.IsType<ChatConfigurationChangedEvent>(
            Assert.Single(((FakeMessagingService)provider.GetRequiredService<IMessagingService>()).Published));

        await new ConfigurationEventListener(configurationService).Handle(published, CancellationToken.None);
        var updated = await configurationService.GetConfiguration();
        Assert.Equal((false, true), (updated.IsAdhocEnabled, updated.IsSupportRequestEnabled));
        Assert.Equal(1, loads);
    }
}
