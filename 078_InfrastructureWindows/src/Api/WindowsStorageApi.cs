/*
 * Totals the capacity and free space of ready fixed and removable drives and exposes the result as
 * an async stream of at most one StorageInfo. Fetch awaits the private worker, which runs the
 * drive scan on a thread-pool task. An I/O or permission error during the scan is logged and turns
 * into null, so the stream ends empty rather than throwing.
 */
using System.Runtime.CompilerServices;

using Application.Abstractions;

using Domain.ValueObjects;

using Microsoft.Extensions.Logging;

namespace Infrastructure.Windows.Api;

/// <summary>
/// Provides access to storage information.
/// </summary>
/// <remarks>This API retrieves the total and free space of the device's fixed and removable drives.</remarks>
public class WindowsStorageApi : IExternalApi<StorageInfo> {
    #region Private fields

    private readonly ILogger<WindowsStorageApi> _logger;

    #endregion Private fields

    #region  Constructor

    public WindowsStorageApi ( ILogger<WindowsStorageApi> logger ) {
        _logger = logger;
    }

    #endregion Constructor
    #region Public Methods & Operators

    /// <summary>
    /// Gets the storage information, if it could be retrieved.
    /// </summary>
    public async IAsyncEnumerable<StorageInfo> Fetch () {
        // Awaiting before yielding means a failed scan produces no items, and a caller using
        // FirstOrDefaultAsync then receives null.
        var storageInfo = await GetStorageInfo ();
        if ( storageInfo != null )
            yield return storageInfo;
    }

    #endregion Public Methods & Operators

    #region Private Methods

    /// <summary>
    /// Get storage information
    /// </summary>
    private async Task<StorageInfo> GetStorageInfo () {
        // Task.Run moves the blocking drive queries off the caller's thread.
        return await Task.Run ( () => {
            try {
                var storageInfo = new StorageInfo () {
                    InternalTotal = 0,
                    InternalFree = 0,
                    ExternalFree = 0,
                    ExternalTotal = 0
                };
                // Get all logical drives
                var drives = DriveInfo.GetDrives ();
                foreach ( var drive in drives ) {
                    if ( !drive.IsReady )
                        continue; // skip unmounted drives
                    // Network, CD-ROM, RAM and unknown drives match neither branch and are not
                    // counted.
                    if ( drive.DriveType == DriveType.Fixed ) {
                        // Sizes are summed, so fixed drives of 256 GB and 512 GB give an
                        // InternalTotal of 768 GB, in bytes.
                        storageInfo.InternalTotal += drive.TotalSize;
                        storageInfo.InternalFree += drive.TotalFreeSpace;
                    }
                    else if ( drive.DriveType == DriveType.Removable ) {
                        storageInfo.ExternalTotal += drive.TotalSize;
                        storageInfo.ExternalFree += drive.TotalFreeSpace;
                    }
                }

                return storageInfo;
            }
            catch ( IOException ioex ) {
                _logger.LogError ( "Information retrieval failed : {Type}", ioex.Message );
            }
            catch ( UnauthorizedAccessException uaex ) {
                _logger.LogError ( "Information retrieval failed due to insufficient permissions : {Type}", uaex.Message );
            }

            // Reached only after one of the two caught exceptions; any other exception type
            // propagates through the task to Fetch.
            return null;
        } );
    }

    #endregion Private Methods
}
