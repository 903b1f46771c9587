using System.Diagnostics.CodeAnalysis;

namespace Domain.ValueObjects;
    
/// <summary>
/// Every size is a required long, so an instance cannot be created without all four values.
/// </summary>
public record StorageProfile
{
    /// <summary>
    /// Use (всего данных приложения)
    /// </summary>
    public required long AppStorageUse { get; set; }

    /// <summary>
    /// Use данных
    /// </summary>
    public required long DataStorageUse { get; set; }

    /// <summary>
    /// Use кэша
    /// </summary>
    public required long CacheStorageUse { get; set; }

    /// <summary>
    /// Use внешнего хранилища
    /// </summary>
    public required long ExternalStorageUse { get; set; }
}
