using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Models;
using Dratavo.DorriRo.LiveSupport.Configuration.Implementation.Filters;
using Dratavo.DorriRo.LiveSupport.Configuration.Implementation.Services;
using Dratavo.DorriRo.LiveSupport.Share.Enums;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Xunit;

namespace Backend.Tests.LiveSupportAbstractions;

public class ConfigurationServiceTests
{
    private readonly FakeSettingsDataProvider _settings = new();
    private readonly FakeMessagingService _messaging = new();
    private ConfigurationService Service => new(_settings, _messaging);

    [Fact]
    public async Task SessionsConfigurationReadsSettingsAndReportsWhenNoneAreStored()
    {
        var (defaults, emptyDefaults) = await Service.GetSessionsConfigurationAsync(CancellationToken.None);
        Assert.Equal((7, true, true), (defaults.SessionRetentionPeriod, defaults.IsChatLogEnabled, emptyDefaults));

        _settings.Settings["MaintenanceConfig.DeletionPolicyInDays"] = "30";
        _settings.Settings["IsChatLogEnabled"] = "false";
        var (stored, emptyStored) = await Service.GetSessionsConfigurationAsync(CancellationToken.None);
        Assert.Equal((30, false, false), (stored.SessionRetentionPeriod, stored.IsChatLogEnabled, emptyStored));
    }

    [Fact]
    public async Task SessionsUpdateChecksRetentionRangeStoresAndAnnouncesTheChange()
    {
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() =>
            Service.UpdateSessionsConfigurationAsync(new SessionsConfiguration { SessionRetentionPeriod = 366 }, CancellationToken.None));
        Assert.Empty(_settings.Settings);

        await Service.UpdateSessionsConfigurationAsync(new SessionsConfiguration { SessionRetentionPeriod = 90, IsChatLogEnabled = true }, CancellationToken.None);

        Assert.Equal("90", _settings.Settings["MaintenanceConfig.DeletionPolicyInDays"]);
        Assert.Equal("True", _settings.Settings["IsChatLogEnabled"]);
        Assert.IsType<SessionConfigurationChangedEvent>(Assert.Single(_messaging.Published));
    }

    [Fact]
    public async Task AttachmentsConfigurationReadsSettingsWithDefaultsAndIsNullWithoutSettings()
    {
        Assert.Null(await Service.GetAttachmentsConfigurationAsync(CancellationToken.None));

        _settings.Settings["AttachmentsConfig.Enabled"] = "true";
        _settings.Settings["AttachmentsConfig.MaximumSizeBytes"] = "1024";
        _settings.Settings["AttachmentsConfig.FilterState"] = "BlackList";
        _settings.Settings["AttachmentsConfig.BlackList"] = ".exe";
        var configuration = await Service.GetAttachmentsConfigurationAsync(CancellationToken.None);

        Assert.Equal((true, 1024L, AttachmentsFilterState.BlackList, ".exe"),
            (configuration.Enabled, configuration.MaximumSizeBytes, configuration.FilterState, configuration.BlackList));
        Assert.StartsWith(".pdf,", configuration.WhiteList);
    }

    [Fact]
    public async Task DeviceAttachmentsRefreshSendsTheListInForceOrDisablesWhenSettingsAreMissing()
    {
        Assert.True(await Service.RefreshDeviceAttachmentsConfig(CancellationToken.None));
        Assert.False(_settings.DeviceConfigs.Single().Enabled);

        _settings.Settings["AttachmentsConfig.Enabled"] = "true";
        _settings.Settings["AttachmentsConfig.FilterState"] = "WhiteList";
        _settings.Settings["AttachmentsConfig.WhiteList"] = ".txt";
        Assert.False(await Service.RefreshDeviceAttachmentsConfig(CancellationToken.None));

        var sent = _settings.DeviceConfigs.Last();
        Assert.Equal((true, ".txt", null, 20971520L), (sent.Enabled, sent.WhiteList, sent.BlackList, sent.MaximumSizeBytes));
    }

    [Fact]
    public async Task ConfigurationEnabledFilterHidesEndpointWhileSettingIsOff()
    {
        var context = new AuthorizationFilterContext(
            new ActionContext(new DefaultHttpContext(), new RouteData(), new ActionDescriptor()), new List<IFilterMetadata>());
        var filter = new ConfigurationEnabledFilter(Service, "IsChatLogEnabled", true);

        await filter.OnAuthorizationAsync(context);
        Assert.Null(context.Result);

        _settings.Settings["IsChatLogEnabled"] = "false";
        await filter.OnAuthorizationAsync(context);
        Assert.IsType<NotFoundResult>(context.Result);
    }
}
