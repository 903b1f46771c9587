using System.IO;
using System.Threading.Tasks;

namespace SolvaVik.Interfaces;

/// <summary>
/// Cached files are keyed by content hash, so lookups, opening and deletion all take the hash.
/// </summary>
public interface IFileService
{
    /// <summary>
    /// Cancels an ongoing file upload or download task.
    /// </summary>
    /// <param name="taskId">Task ID to cancel</param>
    void CancelTask(string taskId);
    void CleanupCacheAndPreviews();
    void DeleteCachedFile(string fileHash);
    /// <summary>
    /// Opens a file picker dialog and processes the selected files.
    /// </summary>
    /// <returns>Task resulting in the selected file metadata</returns>
    Task<FileMetadata[]> ShowFilePickerAsync();
    /// <summary>
    /// The taskId given here is the one CancelTask accepts to stop this work.
    /// </summary>
    Task<FileMetadata> ProcessAndCacheFileAsync(string originalPath, string taskId);
    /// <summary>
    /// Opens a file using the file hash to identify the correct file.
    /// </summary>
    /// <param name="fileHash">File hash for identification</param>
    /// <param name="originalFileName">Original file name for opening</param>
    /// <returns>True if file was found and opened successfully</returns>
    bool OpenFile(string fileHash, string originalFileName);
    /// <summary>
    /// Gets the local cached file path for a given file hash.
    /// </summary>
    /// <param name="fileHash">File hash</param>
    /// <returns>Local file path or null if not found</returns>
    string? GetCachedFilePathByHash(string fileHash);
    /// <summary>
    /// Checks if a file is available locally using the file hash.
    /// </summary>
    /// <param name="fileHash">File hash to check</param>
    /// <returns>True if file is available locally</returns>
    bool IsFileAvailable(string fileHash);
}
