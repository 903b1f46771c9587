/*
 * A contract for storing, changing, finding and removing file-transfer progress records, keyed by
 * session id, with the server id recorded when a record is added.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Implementation.FileTransfer;

public interface IFileTransferDataProvider
{
    Task<FileTransferData> GetAsync(Guid sessionId, CancellationToken cancellationToken = default);

    Task<FileTransferData> AddAsync(FileTransferData data, string serverId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Progress is given as a count of blocks done out of a total block count.
    /// </summary>
    Task<FileTransferData> UpdateAsync(Guid sessionId, int blocksTransferred, int totalBlocks, CancellationToken cancellationToken = default);

    /// <summary>
    /// Here the user id is optional, unlike in the bulk delete below.
    /// </summary>
    Task<FileTransferData> DeleteAsync(Guid sessionId, Guid? userId, CancellationToken cancellationToken = default);

    Task<IList<FileTransferData>> DeleteByPidAsync(Guid userId, string serverId, CancellationToken cancellationToken = default);

    /// <summary>
    /// The room id defaults to null, so callers may query by user alone.
    /// </summary>
    Task<List<FileTransferData>> GetByDeviceAsync(Guid userId, Guid? roomId = null, CancellationToken cancellationToken = default);
}
