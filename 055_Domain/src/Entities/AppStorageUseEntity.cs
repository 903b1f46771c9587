/*
 * Per-app storage record whose AppId and IsStoreApp are fixed at creation while names and sizes
 * stay updatable; the extension sums the sizes.
 */
using Domain.Abstractions;
using System.Diagnostics.CodeAnalysis;

namespace Domain.Entities;

public record AppStorageUseEntity : BaseAuditableEntity
{
    #region Initialiser
    public required string AppId { get; init; } = "";
    #endregion

    #region Managed
    public required string AppName { get; set; } = "";
    public required string Title { get; set; } = "";
    #endregion

    #region Unmanaged
    public required bool IsStoreApp { get; init; } = false;
    public required long AppStorageUse { get; set; } = 0L;
    public required long DataStorageUse { get; set; } = 0L;
    public required long CacheStorageUse { get; set; } = 0L;
    public required long ExternalStorageUse { get; set; } = 0L;
    #endregion
}

public static class AppStorageUseEntityExtensions
{
    /// <summary>
    /// Adds only the app, data and cache figures, leaving ExternalStorageUse out: 100, 20 and 5
    /// with external 50 give 125.
    /// </summary>
    public static long TotalStorage(this AppStorageUseEntity t)
    {
        return t.AppStorageUse + t.DataStorageUse + t.CacheStorageUse;
    }
}
