using Backend.Tests.FrameworkConfiguration;
using Dratavo.DorriRo.Framework.Caching;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Service.Contracts.RemoteControl;
using Xunit;

namespace Backend.Tests.FrameworkCaching;

public class ConfigurationCacheProviderTests
{
    private const string Service = "device";

    /// <summary>
    /// Hands each message to the messenger of another host, as the REST transport does.
    /// </summary>
    private sealed class ForwardingTransport : IMessageTransport
    {
        public IMessenger Target { get; set; }

        public List<string> Sent { get; } = new();

        public string TransportName => "Rest";

        public Task SendAsync(IMessage message)
        {
            Sent.Add(message.Name);
            Target.HandleMessage(message);
            return Task.CompletedTask;
        }
    }

    public class LocalSettings
    {
        public int Value { get; set; }
    }

    /// <summary>
    /// One host's messenger and settings cache, subscribed as the services' Startup does.
    /// </summary>
    private static (Messenger Messenger, ConfigurationCacheProvider Cache) Host(params IMessageTransport[] transports)
    {
        var messenger = new Messenger(new MessagingConfig(), null, transports);
        var cache = new ConfigurationCacheProvider(messenger, new ConfigurationCacheProviderConfig { ServiceName = Service });
        foreach (var name in new[] { MessageNames.Configurations.Updated(Service), MessageNames.Configurations.Deleted(Service) })
        {
            messenger.Subscribe<ConfigurationUpdatedMessage>(name, message =>
            {
                cache.HandleDataSourceChanged(message);
                return ResponseStatus.Ok;
            });
        }

        return (messenger, cache);
    }

    [Fact]
    public void UpdatesAndDeletesReachTheCacheOfAnotherHost()
    {
        var toOther = new ForwardingTransport();
        var (_, cacheA) = Host(toOther);
        var (messengerB, cacheB) = Host();
        toOther.Target = messengerB;
        var providerA = new CachingConfigurationProvider(cacheA, new FakeSettingsDataProvider());
        var providerB = new CachingConfigurationProvider(cacheB, new FakeSettingsDataProvider());

        providerA.UpdateConfiguration(new DeviceLogConfig { ReportType = 3, DumpLogsCategories = "net" });

        Assert.Equal(MessageNames.Configurations.Updated(Service), Assert.Single(toOther.Sent));
        var read = providerB.ReadConfiguration<DeviceLogConfig>();
        Assert.Equal(("net", (byte)3), (read.DumpLogsCategories, read.ReportType));

        providerA.DeleteConfiguration(typeof(DeviceLogConfig));

        Assert.Equal(MessageNames.Configurations.Deleted(Service), toOther.Sent[1]);
        Assert.Equal((byte)1, providerB.ReadConfiguration<DeviceLogConfig>().ReportType);
    }

    [Fact]
    public void AnUpdateOfATypeFromAnUntrustedAssemblyIsRefused()
    {
        var (_, cache) = Host();
        var message = new Message<ConfigurationUpdatedMessage>
        {
            TypedContent = new ConfigurationUpdatedMessage { Operation = Operation.Edit, TypeName = typeof(LocalSettings).AssemblyQualifiedName, Data = "{\"Value\":1}" }
        };

        var error = Assert.Throws<InvalidOperationException>(() => cache.HandleDataSourceChanged(message));
        Assert.Contains("is not trusted", error.Message);
    }
}
