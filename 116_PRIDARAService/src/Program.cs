using Application;
using Application.Core.Options.ServerConfigs;
using Infrastructure;
using Infrastructure.Database.OptionsProvider;
using Infrastructure.Linux;
using MediatR;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PRIDARA.Service.Workers;
using Serilog;

namespace PRIDARA.Service;

/// <summary>
/// The agent's start: the per-OS defaults (database, pdb.ini, log path) under the settings file and
/// command line, the SQLite config sources, the options the code reads, the application,
/// infrastructure and Linux services, and the workers.
/// </summary>
public static class Program
{
    public static async Task Main(string[] args)
    {
        Console.WriteLine(AsciiArt.DRATAVO_DORRIRO_AGENT);
        await Build(args).RunAsync();
    }

    public static IHost Build(string[] args, Action<IServiceCollection>? configure = null)
    {
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings
        {
            Args = args,
            ContentRootPath = AppContext.BaseDirectory
        });

        builder.Configuration.Sources.Insert(0, new MemoryConfigurationSource { InitialData = DorriRoAgentStartupArgs.Current! });
        builder.Configuration.AddEntityConfiguration();

        // SQLite creates the database file but not its folder.
        var database = new SqliteConnectionStringBuilder(builder.Configuration.GetConnectionString("DefaultConnection")).DataSource;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(database))!);

        var services = builder.Services;
        Bind<StartupArgs>(StartupArgs.NAME);
        Bind<LandanixConfig>(LandanixConfig.NAME);
        Bind<ProfOiConfig>(ProfOiConfig.NAME);
        Bind<CookConfig>(CookConfig.NAME);
        Bind<WatchlistConfig>(WatchlistConfig.NAME);
        Bind<VpnConfig>(VpnConfig.NAME);
        Bind<SharedTopicConfig>(SharedTopicConfig.NAME);
        Bind<LiveViewConfig>("lv");
        Bind<FindConfig>(FindConfig.NAME);
        Bind<FindProfiles>(FindProfiles.NAME);
        Bind<MellerexConfig>(MellerexConfig.NAME);
        Bind<MellerexQueueConfig>(MellerexQueueConfig.NAME);
        Bind<AgentLoginConfig>(AgentLoginConfig.NAME);
        Bind<AppWhitelistConfig>(AppWhitelistConfig.NAME);

        services.AddApplicationServices();
        services.AddInfrastructureServices(builder.Configuration);
        services.AddLinuxInfrastructureServices();

        services.AddHostedService<HealthChecker>();
        services.AddHostedService<DratavoCommProtocolWorker>();
        services.AddHostedService<OperationalIntelligenceEventWorker>();
        services.AddHostedService<JobExecutionWorker>();
        services.AddHostedService<LiveViewWorker>();
        services.AddHostedService<PridaraPipeWorker>();
        services.AddHostedService<XacPipeWorker>();
        services.AddHostedService<VpnXtSockWorker>();

        services.AddSerilog((_, logger) => logger.ReadFrom.Configuration(builder.Configuration));
        services.AddSystemd();

        configure?.Invoke(services);

        var host = builder.Build();
        ServiceLocator.Inject(host.Services.GetRequiredService<ISender>(), host.Services.GetRequiredService<IPublisher>());
        return host;

        // Several options keep their raw JSON in non-public properties.
        void Bind<T>(string section) where T : class =>
            services.Configure<T>(builder.Configuration.GetSection(section), o => o.BindNonPublicProperties = true);
    }
}
