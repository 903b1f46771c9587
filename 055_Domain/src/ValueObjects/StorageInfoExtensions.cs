/*
 * Copies the internal and external totals and free amounts from a storage usage entity into a new
 * StorageInfo value.
 */
using Domain.Entities;

namespace Domain.ValueObjects;

//把Entity 转换成对应的
public static class StorageInfoExtensions
{
    public static StorageInfo FromEntity(this StorageUsageEntity entity)
    {
        return new StorageInfo
        {
            InternalTotal = entity.InternalTotal,
            ExternalTotal = entity.ExternalTotal,
            InternalFree = entity.InternalFree,
            ExternalFree = entity.ExternalFree,
        };
    }
}
