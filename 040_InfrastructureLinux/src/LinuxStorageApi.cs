/*
 * Reports Linux storage as a single StorageInfo yielded from an async stream, summing size and
 * free space over every ready fixed drive into the internal figures and leaving external figures
 * zero.
 */
using System.Runtime.CompilerServices;
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux;

public sealed class LinuxStorageApi : IExternalApi<StorageInfo>
{
    public async IAsyncEnumerable<StorageInfo> Fetch()
    {
        await Task.CompletedTask;
        yield return GetStorageInfo();
    }

    private static StorageInfo GetStorageInfo()
    {
        long total = 0, free = 0;

        var drives = DriveInfo.GetDrives();

        foreach (var drive in drives)
        {
            // Not-ready drives are skipped because reading their sizes throws.
            if (drive is { IsReady: true, DriveType: DriveType.Fixed })
            {
                total += drive.TotalSize;
                free += drive.TotalFreeSpace;
            }
        }

        return new StorageInfo
        {
            InternalFree = free,
            InternalTotal = total,
            ExternalFree = 0,
            ExternalTotal = 0
        };
    }
}
