/*
 * Persists JSON strings keyed by name in a LiteDB file inside the machine-wide common application
 * data folder. SaveState serialises writes through a one-slot semaphore, upserts a record stamped
 * with UTC time and forces a checkpoint. LoadState reads the same collection directly and gives
 * null when the key is absent, logging a warning.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using SolvaVik.Interfaces;
using LiteDB;

namespace SolvaVik.Services;

public class StorageService : IStorageService
{
    private readonly LiteDatabase _db;
    private readonly string _sharedDataFolder;
    private readonly ILogger<StorageService> _logger;
    private readonly SemaphoreSlim _dbSemaphore;

    public StorageService(ILogger<StorageService> logger, LiteDatabase? db = null)
    {
        // Using CommonApplicationData
        _sharedDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "DRATAVO", "DorriRo", "DorriRoChat", "AppStateData");
        
        // Use SemaphoreSlim as a lightweight mutex for asynchronous operations
        _dbSemaphore = new SemaphoreSlim(1, 1);
        _logger = logger;

        Directory.CreateDirectory(_sharedDataFolder);

        string dataPath = Path.Combine(_sharedDataFolder, "AppState.db");
        // Allow DI injection or default initialization
        _db = db ?? new LiteDatabase(dataPath, null);
    }

    public async Task SaveState(string key, string json)
    {
        await _dbSemaphore.WaitAsync();
        try
        {
            var col = _db.GetCollection<StateItem>("states");
            // Upsert inserts or replaces by Key, the document id, so saving the same key again
            // overwrites its JSON and timestamp.
            col.Upsert(new StateItem
            {
                Key = key,
                Json = json,
                UpdatedUtc = DateTime.UtcNow
            });
            
            // Force checkpoint to ensure durability
            _db.Checkpoint();
            _logger.LogInformation("State with key '{Key}' saved: {Json}", key, json);
        }
        finally
        {
            _dbSemaphore.Release();
        }
    }

    public Task<string?> LoadState(string key)
    {
        // Lookup is by Key; the null-conditional turns a missing record into a null result.
        var json = _db.GetCollection<StateItem>("states").FindById(key)?.Json;
        if (json is null)
        {
            _logger.LogWarning("State with key '{Key}' not found.", key);
        }
        else
        {
            _logger.LogInformation("State with key '{Key}' loaded successfully: {Json}", key, json);
        }
        
        // Returns an already completed task; nothing here is awaited.
        return Task.FromResult(json);
    }

    private sealed class StateItem
    {
        /// <summary>
        /// BsonId makes Key the document id that FindById and Upsert match on.
        /// </summary>
        [BsonId]
        public required string Key { get; set; }
        public required string Json { get; set; }
        public DateTime UpdatedUtc { get; set; }
    }
}
