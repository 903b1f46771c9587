/*
 * Describes one installed app. The id and the store, browser and system flags are fixed once
 * created, while the path, name, version, title and four storage sizes stay settable for later
 * updates. A static extension sums part of the storage figures.
 */
namespace Domain.Entities;

public record InstalledAppEntity : Abstractions.BaseAuditableEntity
{
    public required string AppId { get; init; }
    public required string ExecutablePath { get; set; }
    public required string AppName { get; set; }
    public required string Version { get; set; }
    public required string Title { get; set; }
    public required bool IsStoreApp { get; init; }
    public required bool IsBrowserApp { get; init; }
    public required bool IsSystemApp { get; init; }
    public required long AppStorageUse { get; set; }
    public required long DataStorageUse { get; set; }
    public required long CacheStorageUse { get; set; }
    public required long ExternalStorageUse { get; set; }
}

public static class InstalledAppEntityExtensions
{
    /// <summary>
    /// Adds only the app, data and cache use: for example 100 + 20 + 5 gives 125, and
    /// ExternalStorageUse is left out.
    /// </summary>
    public static long TotalStorage( this InstalledAppEntity t )
        => t.AppStorageUse + t.DataStorageUse + t.CacheStorageUse;
}
