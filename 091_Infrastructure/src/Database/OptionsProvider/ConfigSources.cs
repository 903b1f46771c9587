using Microsoft.Extensions.Configuration;

namespace Infrastructure.Database.OptionsProvider;

// Each source hands out its provider's single instance, the one ReloadOptionsHook reloads.

public sealed class MellerexConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => MellerexConfigProvider.Instance;
}

public sealed class MellerexQueueConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => MellerexQueueConfigProvider.Instance;
}

public sealed class WatchListConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => WatchListConfigProvider.Instance;
}

public sealed class ProfileConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => ProfileConfigProvider.Instance;
}

public sealed class CookConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => CookConfigProvider.Instance;
}

/// <summary>The app list ("appList", the system allow list).</summary>
public sealed class SysBiListConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => AppWhitelistConfigProvider.Instance;
}

public sealed class LandanixConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => LandanixConfigProvider.Instance;
}

public sealed class VpnConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => VpnConfigProvider.Instance;
}

public sealed class SystemLiveViewConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => SystemLiveViewConfigProvider.Instance;
}

public sealed class UserLiveViewConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => UserLiveViewConfigProvider.Instance;
}

public sealed class SharedTopicConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => SharedTopicConfigProvider.Instance;
}

public sealed class FindConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => FindConfigProvider.Instance;
}

public sealed class FindProfileSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => FindProfileProvider.Instance;
}

public sealed class SmartBatteryConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => SmartBatteryConfigProvider.Instance;
}

public sealed class AgentLoginConfigSource : IConfigurationSource
{
    public IConfigurationProvider Build(IConfigurationBuilder builder) => AgentLoginConfigProvider.Instance;
}
