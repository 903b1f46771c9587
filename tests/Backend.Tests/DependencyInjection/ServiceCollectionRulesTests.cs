using Dratavo.Data.SqlClient;
using Dratavo.DependencyInjection;
using Dratavo.DependencyInjection.Abstractions;
using Dratavo.DependencyInjection.Implementation;
using Dratavo.SensitiveDataProtection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using SettingsDependencyInjection = Dratavo.MobiControl.Settings.Implementation.DependencyInjection;

namespace Backend.Tests.DependencyInjection;

public interface IPlugin;

public class PluginA : IPlugin;

public class PluginB : IPlugin;

[EnumerableService]
public interface IHandler;

public class Handler : IHandler;

public class ServiceCollectionRulesTests
{
    private static IServiceCollection Decorated(params (string Key, string Value)[] settings)
        => new ServiceCollection().Decorate(new ConfigurationBuilder()
            .AddInMemoryCollection(settings.Select(s => KeyValuePair.Create(s.Key, s.Value)))
            .Build());

    [Fact]
    public void A_library_registered_twice_is_refused()
    {
        var wrapper = new ContainerWrapper(new ServiceCollection());
        SettingsDependencyInjection.ConfigureServices(wrapper);

        Assert.Throws<InvalidOperationException>(() => SettingsDependencyInjection.ConfigureServices(wrapper));
    }

    [Fact]
    public void Other_types_may_repeat_but_not_under_the_same_key()
    {
        var services = Decorated();
        services.AddSingleton<IPlugin, PluginA>();
        services.AddSingleton<IPlugin, PluginB>();
        services.AddKeyedSingleton<IPlugin, PluginA>("a");

        Assert.Throws<InvalidOperationException>(() => services.AddKeyedSingleton<IPlugin, PluginB>("a"));
        Assert.Equal(2, services.BuildServiceProvider().GetServices<IPlugin>().Count());
    }

    [Fact]
    public void An_enumerable_service_lists_its_keyed_registrations_too()
    {
        var services = Decorated();
        services.AddSingleton<IHandler, Handler>();
        services.AddKeyedSingleton<IHandler, Handler>("a");
        services.AddKeyedSingleton<IHandler, Handler>("b");

        Assert.Equal(3, services.BuildServiceProvider().GetServices<IHandler>().Count());
    }

    [Fact]
    public void Configuration_allows_or_forbids_by_namespace_prefix()
    {
        var services = Decorated(
            ("Dratavo:DependencyInjection:Dratavo.SensitiveDataProtection:AllowDuplicateRegistration", "true"),
            ("Dratavo:DependencyInjection:Dratavo.Data:AllowRegistration", "false"));
        services.AddTransient<IDataKeyService, DataKeyService>();
        services.AddTransient<IDataKeyService, DataKeyService>();

        Assert.Throws<InvalidOperationException>(() => services.AddSingleton<IDatabase>(_ => null));
    }

    [Fact]
    public void Deferred_checks_report_every_fault_when_the_provider_is_built()
    {
        var services = Decorated();
        services.EnforceDratavoDependencyInjectionOnBuild();
        services.AddTransient<IDataKeyService, DataKeyService>();
        services.AddTransient<IDataKeyService, DataKeyService>();
        services.AddTransient<ISensitiveDataEncryptionService, SensitiveDataEncryptionService>();
        services.AddTransient<ISensitiveDataEncryptionService, SensitiveDataEncryptionService>();

        var error = Assert.Throws<InvalidOperationException>(() => services.BuildServiceProvider());
        Assert.Contains(typeof(IDataKeyService).FullName, error.Message);
        Assert.Contains(typeof(ISensitiveDataEncryptionService).FullName, error.Message);
    }

    [Fact]
    public void Enforcing_seals_the_collection_and_registrations_cannot_be_changed()
    {
        var plain = new ServiceCollection();
        var services = plain.Decorate();
        services.AddSingleton<IPlugin, PluginA>();

        Assert.Throws<NotSupportedException>(() => services.RemoveAt(0));
        plain.EnforceDratavoDependencyInjection();
        Assert.Throws<InvalidOperationException>(() => services.AddSingleton<IPlugin, PluginB>());
    }

    [Fact]
    public void Named_registrations_are_found_by_name()
    {
        var services = new ServiceCollection();
        var wrapper = new ContainerWrapper(services);
        wrapper.AddNamedSingleton<IPlugin, PluginA>("a");
        var provider = services.BuildServiceProvider();

        var named = provider.GetRequiredService<INamedDependencyProvider<IPlugin>>();
        Assert.IsType<PluginA>(named.Get("a"));
        Assert.Throws<KeyNotFoundException>(() => named.Get("b"));
        Assert.IsType<PluginA>(provider.GetRequiredService<IReadOnlyDictionary<string, IPlugin>>()["a"]);
    }
}
