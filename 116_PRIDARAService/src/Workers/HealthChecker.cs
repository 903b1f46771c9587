/*
 * Acts as a startup gate. It stops the whole application unless the process has admin rights and a
 * Pdb path is configured. After both checks pass, it deletes an old database file if one exists,
 * applies pending EF Core migrations, and watches the Pdb file's directory for deleted .ini files.
 * Each step resolves its services from its own DI scope, so scoped services such as the DbContext
 * are disposed when that step ends. A deleted .ini file later stops the application through the
 * same lifetime object.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core.Options.ServerConfigs;
using Infrastructure.Abstractions;
using Infrastructure.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PRIDARA.Service.Workers;

sealed class HealthChecker(IServiceScopeFactory scopes, ILogger<HealthChecker> logger, IHostApplicationLifetime lifetime) : BackgroundService
{
    /// <summary>
    /// Kept in a field so the watcher outlives ExecuteAsync and keeps raising events; it is
    /// released in Dispose.
    /// </summary>
    FileSystemWatcher? _watcher;

    protected override async Task ExecuteAsync(CancellationToken token)
    {
        // Each failed check logs, requests application stop and returns, so migrations and the
        // watcher are reached only after both checks pass.
        var rootPrivileges = await CheckRootPrivileges();

        logger.LogInformation("Process has root privileges: {Status}", rootPrivileges);

        if (!rootPrivileges)
        {
            logger.LogError("Cannot proceed without root privileges");

            lifetime.StopApplication();

            return;
        }

        if (!IsMcEnrolled())
        {
            logger.LogError("Cannot proceed, please enroll to a mobicontrol server");

            lifetime.StopApplication();

            return;
        }

        CheckForLegacyDatabase();

        ApplyPendingMigrations();

        using (var scope = scopes.CreateScope())
        {
            var startupArgs = scope.ServiceProvider.GetRequiredService<IOptionsMonitor<StartupArgs>>();

            // GetDirectoryName returns null for a null or root path; for example, a Pdb of
            // /opt/mc/app.pdb gives /opt/mc.
            var directory = Path.GetDirectoryName(startupArgs.CurrentValue.Pdb);

            if (directory == null)
            {
                logger.LogError("Cannot find MC installation directory, exiting!");

                lifetime.StopApplication();

                return;
            }

            _watcher = new FileSystemWatcher(directory, "*.ini")
            {
                EnableRaisingEvents = true
            };

            // Only deletions are handled, and removing any *.ini file in that directory counts as
            // unenrollment.
            _watcher.Deleted += OnMcUnEnrolled;
        }
    }

    void OnMcUnEnrolled(object sender, FileSystemEventArgs e)
    {
        logger.LogError("MC has been unenrolled, killing DorriRo Agent!");

        lifetime.StopApplication();
    }

    /// <summary>
    /// _watcher stays null when ExecuteAsync returned before the watcher setup, so the null check
    /// is needed. The handler is detached before the watcher is disposed.
    /// </summary>
    public override void Dispose()
    {
        if (_watcher != null)
        {
            _watcher.Deleted -= OnMcUnEnrolled;
            _watcher.Dispose();
        }

        base.Dispose();
    }

    /// <summary>
    /// A failed delete is logged and not rethrown, so startup still goes on to the migrations.
    /// </summary>
    void CheckForLegacyDatabase()
    {
        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "DRATAVO", "DorriRo", "DorriRoDB.db");

        var exists = File.Exists(path);

        if (!exists) return;

        logger.LogWarning("Deprecated database exists, cleaning up");

        try
        {
            File.Delete(path);
        }
        catch (Exception e)
        {
            logger.LogError("Unable to remove {Path}: {Message}", path, e.Message);
        }
    }

    bool IsMcEnrolled()
    {
        using var scope = scopes.CreateScope();

        var startupArgs = scope.ServiceProvider.GetRequiredService<IOptionsMonitor<StartupArgs>>();

        // A null or empty Pdb value counts as not enrolled.
        return !string.IsNullOrEmpty(startupArgs.CurrentValue.Pdb);
    }

    void ApplyPendingMigrations()
    {
        using var scope = scopes.CreateScope();

        var context = scope.ServiceProvider.GetRequiredService<DorriRoDbContext>();

        // Migrate runs only when this list is non-empty; the count is logged together with the
        // connection string either way.
        var pending = context.Database.GetPendingMigrations().ToList();

        logger.LogInformation("DRATAVO DorriRo Agent Database: {Path} ; {Count} pending migration(s)",
            context.Database.GetConnectionString(), pending.Count);

        if (pending.Count == 0) return;

        logger.LogInformation("Applying migrations");

        context.Database.Migrate();

        logger.LogInformation("Migrations done");
    }


    async Task<bool> CheckRootPrivileges()
    {
        using var scope = scopes.CreateScope();

        var adminAccessValidator = scope.ServiceProvider.GetRequiredService<IAdminAccessValidator>();

        return await adminAccessValidator.IsAdmin();
    }
}
