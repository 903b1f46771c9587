using Application.Abstractions;
using Domain.Entities;
using System;
using System.Threading.Tasks;

namespace Infrastructure.Database.Repositories;

/// <summary>
/// Settings store built on the repository's Insert, which upserts by Name when given the settings
/// repository.
/// </summary>
public sealed class KeyValueStore(IGenericRepository<GlobalSettingsEntity> repository) : IKeyValueStore
{
    private readonly IGenericRepository<GlobalSettingsEntity> _repository = repository;

    /// <summary>
    /// Reads every setting and matches the key in memory; a missing key gives null.
    /// </summary>
    public async Task<T?> Get<T>(string key, CancellationToken token = default) where T : struct
    {
        var settings = await _repository.GetAll(token);
        var value = settings.FirstOrDefault(x => x.Name == key)?.Value;
        // Parsed back the way Set wrote it (ToString); DateTimeOffset is not IConvertible, so the
        // type's converter is used. It throws when the stored text cannot be parsed as T.
        return value is not null ? (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(value)! : null;
    }

    public async Task<int> Set<T>(string key, T value, CancellationToken token = default) where T : struct
    {
        // Stored via ToString, so reading back through Get<T> depends on the format ToString
        // produced.
        return await Set(key, value.ToString(), token);
    }

    public async Task<string?> Get(string key, CancellationToken token = default)
    {
        var value = await _repository.GetAll(token);
        return value.FirstOrDefault(x => x.Name == key)?.Value;
    }

    public async Task<int> Set(string key, string value, CancellationToken token = default)
    {
        // A new entity is built each time; existing keys are only overwritten if the repository
        // upserts on Name.
        return await _repository.Insert(new GlobalSettingsEntity
        {
            Name = key,
            Value = value,
        }, token);
    }
}
