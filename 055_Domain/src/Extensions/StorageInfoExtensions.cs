/*
 * Maps a stored storage-usage entity to a StorageInfo value by copying the internal and external
 * total and free figures field by field.
 */
using Domain.Entities;
using Domain.ValueObjects;

namespace Domain.Extensions;

public static class StorageInfoExtensions
{
    public static StorageInfo FromEntity(this StorageUsageEntity entity)
    {
        return new StorageInfo()
        {
            InternalTotal = entity.InternalTotal,
            ExternalTotal = entity.ExternalTotal,
            InternalFree = entity.InternalFree,
            ExternalFree = entity.ExternalFree,
        };
    }
}
