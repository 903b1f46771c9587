/*
 * Keeps the app exception table in step with the app whitelist configuration. Start subscribes to
 * reloads, and each reload deletes every stored row and then inserts one entity per configured
 * entry. Nothing is written until Start is called and the configuration changes.
 */
using System.Threading;
using Application.Abstractions;
using Domain.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Core.Options.ServerConfigs;

/// <summary>
/// Performs initialization pattern to watch configs change
/// </summary>
public sealed class ConfigWatcher
{
    private readonly IGenericRepository<AppExceptionEntity> _repository;
    private readonly ILogger<ConfigWatcher> _logger;
    private readonly IOptionsMonitor<AppWhitelistConfig> _appWhitelistOptions;
    /// <summary>
    /// Holds one slot, so a second reload waits for the first rebuild to finish instead of
    /// interleaving deletes and inserts.
    /// </summary>
    private readonly SemaphoreSlim _updateLock = new(1, 1);

    public ConfigWatcher(IGenericRepository<AppExceptionEntity> repository, IOptionsMonitor<AppWhitelistConfig> appWhitelistOptions, ILogger<ConfigWatcher> logger)
    {
        _repository = repository;
        _logger = logger;
        _appWhitelistOptions = appWhitelistOptions;
    }
    
    /// <summary>
    /// Applies AppEntires to db
    /// </summary>
    public void Start()
    {
        _appWhitelistOptions.OnChange(UpdateAppExceptionEntities);
    }

    private async void UpdateAppExceptionEntities(AppWhitelistConfig config, string? _)
    {
        await _updateLock.WaitAsync();
        try
        {
            // Clearing first makes removed entries disappear; an empty list leaves the table
            // empty.
            await _repository.DeleteAll();
            foreach (var appEntry in config.AppEntries)
            {
                await _repository.Insert(new AppExceptionEntity
                {
                    PackageId = appEntry.PackageId,
                    AppId = appEntry.AppId,
                    Activity = appEntry.Activity,
                    Usage = appEntry.Usage
                });
            }
        }
        catch (Exception ex)
        {
            // An error is only logged, so a failure partway through leaves a partly rebuilt table
            // until the next change.
            _logger.LogError(message: "Error while updating app exceptions: {Message}", args: ex.Message);
        }
        finally
        {
            // Released in finally so a failed update cannot block later reloads.
            _updateLock.Release();
        }
    }
}
