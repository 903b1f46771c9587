/*
 * Registers the infrastructure layer's services on an IServiceCollection and supplies default
 * configuration values for each platform. AddInfrastructureServices is the one public entry point.
 * It adds the repositories, a SQLite-backed DbContext with save-changes interceptors, the job
 * scheduler, an options reload hook, the SFTP uploader and a memory cache. DorriRoAgentStartupArgs
 * exposes dictionaries keyed by configuration paths, covering the connection string, pdb file
 * locations and the log path. Current returns the Windows set on Windows and the Linux set on any
 * other OS.
 */
using Application.Abstractions;

using Domain.Entities;

using Infrastructure.Database;
using Infrastructure.Database.Interceptors;
using Infrastructure.Database.Repositories;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Infrastructure;

/// <summary>
/// Provides extension methods for registering infrastructure services in a dependency injection container.
/// </summary>
/// <remarks>The DependencyInjection class includes methods for adding core infrastructure services, such as
/// database integration, to an application's service collection. These methods are typically used during application
/// startup to configure the service registrations required by the infrastructure layer. Use these methods to ensure
/// that services are resolved correctly and dependencies are properly managed throughout the application.</remarks>
public static class DependencyInjection
{
    /// <summary>
    /// The extension block turns the methods below into extension methods on IServiceCollection,
    /// with services naming the collection they are called on.
    /// </summary>
    extension(IServiceCollection services)
    {
        public void AddInfrastructureServices(IConfigurationRoot config)
        {
            services.RegisterRepositories();
            // The connection string is read inside the options lambda each time a context is
            // built, so config must hold ConnectionStrings:DefaultConnection by then.
            services.RegisterDatabase(config);

            // A singleton keeps one set of timers and one job queue for the whole process; the
            // scheduler makes its own scope for each job it runs.
            services.AddSingleton<ITaskScheduler, Services.JobScheduler>();
            services.AddSingleton<Application.Core.Comm.Abstractions.IReloadOptionsHook, Database.OptionsProvider.ReloadOptionsHook>();

            services.AddTransient<IDratavoFtpServer, Services.DratavoFtpServer>();

            services.AddMemoryCache();
        }

        #region Core
        private void RegisterDatabase(IConfigurationRoot config)
        {
            // Interceptors are transient services, so the options lambda below gets fresh
            // instances of every registered ISaveChangesInterceptor for each context.
            services.AddTransient<ISaveChangesInterceptor, AuditingInterceptor>();

            services.AddDbContext<DorriRoDbContext>((sp, builder) =>
            {
                // Because both the context and its options are transient, this lambda runs for
                // every context instance resolved.
                builder.UseSqlite(config.GetConnectionString("DefaultConnection"))
                    .AddInterceptors(sp.GetServices<ISaveChangesInterceptor>())
                    .EnableDetailedErrors();
            }, ServiceLifetime.Transient, ServiceLifetime.Transient);// Transient is vital for cross-process database access, don't change
        }

        private void RegisterRepositories()
        {
            // This open generic mapping serves any entity type; for the entity types registered
            // explicitly below, the container resolves those closed registrations instead.
            services.AddTransient(typeof(IGenericRepository<>), typeof(GenericRepository<>));
            services.AddTransient<IGenericRepository<AppExceptionEntity>, Database.Repositories.AppExceptionRepository>();
            services.AddTransient<IGenericRepository<AppStorageUseEntity>, Database.Repositories.AppStorageRepository>();
            services.AddTransient<IGenericRepository<GlobalSettingsEntity>, Database.Repositories.GlobalSettingsRepository>();
            services.AddTransient<IGenericRepository<InstalledAppEntity>, Database.Repositories.InstalledAppRepository>();
            services.AddTransient<IGenericRepository<LastAppStorageEntity>, Database.Repositories.LastAppStorageRepository>();
            services.AddTransient<IGenericRepository<ConfigEntity>, Database.Repositories.ConfigsRepository>();
            services.AddTransient<IUnsafeRepository, UnsafeRepository>();
            services.AddTransient<IKeyValueStore, KeyValueStore>();
        }
        #endregion
    }
}

public record DorriRoAgentStartupArgs
{
    /// <summary>
    /// Both getters write into this one static dictionary and return that same instance.
    /// </summary>
    private static readonly Dictionary<string, string> Defaults = [];

    public static Dictionary<string, string> Linux
    {
        get
        {
            // Keys use the colon-separated configuration path form, so this is the value
            // GetConnectionString("DefaultConnection") reads.
            Defaults["ConnectionStrings:DefaultConnection"] = $@"Data Source=/usr/opt/DorriRo/DorriRoDB.db";
            Defaults["AgentArgs:Pdb0"] = @"/usr/opt/MobiControl/pdb.ini";
            // This key sets the path argument of the first configured Serilog sink.
            Defaults["Serilog:WriteTo:0:Args:path"] = @"/usr/share/DRATAVO/DorriRo/Logs/PRIDARA.Service-.log";
            return Defaults;
        }
    }

    public static Dictionary<string, string> Windows
    {
        get
        {
            // The database path is rebuilt on every get from the ProgramFiles special folder.
            var dir = Path.Combine([Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                "DRATAVO", "DorriRo", "DRATAVO DorriRo Windows Agent", "Service", "DorriRoDB.db"]);

            Defaults["ConnectionStrings:DefaultConnection"] = $@"DataSource={dir}";
            // There are two candidate pdb.ini locations, one under the 32-bit and one under the
            // 64-bit Program Files folder; they are stored as Pdb0 and Pdb1.
            string[] pdbs = [
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "DRATAVO", "MobiControl", "pdb.ini"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "DRATAVO", "MobiControl", "pdb.ini"),
            ];

            Defaults["AgentArgs:Pdb0"] = pdbs[0];
            Defaults["AgentArgs:Pdb1"] = pdbs[1];
            return Defaults;
        }
    }

    /// <summary>
    /// The OS check runs on every access, and the chosen getter runs again each time.
    /// </summary>
    public static Dictionary<string, string> Current => System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows) ? Windows : Linux;
}
