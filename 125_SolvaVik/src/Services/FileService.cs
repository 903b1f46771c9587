/*
 * Manages file attachments on disk in three folders: a permanent cache under local app data whose
 * files are named by content hash, a staging folder for in-flight uploads, and a temp folder
 * holding copies that the shell opens. An upload goes from the picker to ProcessAndCacheFileAsync,
 * which copies the source to a GUID-named .tmp file and SHA-256 hashes it, and then to
 * FinalizeUpload, which moves that .tmp into the cache under the hash or deletes it. Opening
 * copies a cached file into a per-hash preview folder under its original name, and copies it again
 * when the existing copy's hash no longer matches. Running staging jobs keep a
 * CancellationTokenSource in a shared dictionary keyed by task id, so CancelTask can stop them.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using SolvaVik.Interfaces;

namespace SolvaVik.Services;

public class FileService : IFileService
{
    private readonly ILogger<FileService> _logger;
    
    // Paths
    private readonly string _localAttachmentsFolder; // Permanent Cache
    private readonly string _uploadTempFolder;       // Temporary processing (.tmp)
    private readonly string _previewTempFolder;      // For user to open files (guaranteed filename)
    
    // Task management for cancellation
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _activeTasks;

    public FileService(ILogger<FileService> logger)
    {
        // 1. Define Base Paths
        // Attachments: %LOCALAPPDATA%\DRATAVO\DorriRo\DorriRoChat\Attachments\<hash>
        _localAttachmentsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DRATAVO", "DorriRo", "DorriRoChat", "Attachments");

        // Upload Temp: %LOCALAPPDATA%\DRATAVO\DorriRo\DorriRoChat\UploadTemp\<guid>.tmp
        _uploadTempFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "DRATAVO", "DorriRo", "DorriRoChat", "UploadTemp");

        // Preview Temp: %TEMP%\DRATAVO\DorriRo\DorriRoChat\AttachmentsPreview\<hash>\<filename>
        _previewTempFolder = Path.Combine(
            Path.GetTempPath(),
            "DRATAVO", "DorriRo", "DorriRoChat", "AttachmentsPreview");

        // ProcessAndCacheFileAsync adds entries, and either CancelTask or that method's finally
        // block removes them, whichever runs first; because both use TryRemove, only one of them
        // gets the source and disposes it.
        _activeTasks = new ConcurrentDictionary<string, CancellationTokenSource>();

        _logger = logger;
        // Only the cache and staging folders are created here; the preview folder comes into being
        // per hash in GetPreviewFilePath when a file is first opened, so ClearFolderContents has
        // to allow it to be missing.
        Directory.CreateDirectory(_localAttachmentsFolder);
        Directory.CreateDirectory(_uploadTempFolder);
    }
    
    /// <summary>
    /// The entry is removed before cancelling, so the finally block of ProcessAndCacheFileAsync
    /// finds nothing and does not dispose it again. An unknown or finished task id is ignored. The
    /// awaited copy or hash then throws OperationCanceledException, and that method deletes the
    /// staged file.
    /// </summary>
    public void CancelTask(string taskId)
    {
        if (_activeTasks.TryRemove(taskId, out var cts))
        {
            _logger.LogInformation("Cancelling task: {TaskId}", taskId);
            cts.Cancel();
            cts.Dispose();
        }
    }

    /// <summary>
    /// Only the cache entry is removed; a preview copy of the same hash stays in the preview
    /// folder. A hash that GetValidatedCachedPath rejects does nothing.
    /// </summary>
    public void DeleteCachedFile(string fileHash)
    {
        // Validate path to prevent traversal attacks
        string? filePath = GetValidatedCachedPath(fileHash);
        
        if (filePath is not null)
        {
            TryDeleteFile(filePath);
            _logger.LogInformation("Cleanup requested for hash: {Hash}", fileHash);
        }
    }

    /// <summary>
    /// Empties all three folders but keeps the folders themselves. Each folder is cleared on its
    /// own, so a failure in one does not stop the others.
    /// </summary>
    public void CleanupCacheAndPreviews()
    {
        _logger.LogInformation("Attempting to cleanup attachments cache and previews...");
        ClearFolderContents(_localAttachmentsFolder);
        ClearFolderContents(_uploadTempFolder);
        ClearFolderContents(_previewTempFolder);
        _logger.LogInformation("Attachments cache and previews cleaned.");
    }
    
    /// <summary>
    /// Best effort: locked or failing entries are logged and skipped, and nothing is thrown to the
    /// caller.
    /// </summary>
    private void ClearFolderContents(string folderPath)
    {
        if (!Directory.Exists(folderPath))
        {
            _logger.LogWarning("{Path} not found, nothing to clear.", folderPath);
            return;
        }

        try
        {
            // Read-only flags are cleared at every depth first, because a recursive
            // Directory.Delete fails on read-only files, and preview copies are marked read-only.
            var dirInfo = new DirectoryInfo(folderPath);
            
            // Remove Read-Only attributes first
            foreach (var file in dirInfo.GetFiles("*", SearchOption.AllDirectories))
            {
                if (file.IsReadOnly) file.IsReadOnly = false;
            }

            // Delete files
            foreach (var file in Directory.GetFiles(folderPath))
            {
                // Only top-level files go through TryDeleteFile here; nested files are removed
                // along with their subdirectory below.
                TryDeleteFile(file);
            }

            // Delete subdirectories
            foreach (var dir in Directory.GetDirectories(folderPath))
            {
                try 
                {
                    Directory.Delete(dir, true);
                }
                catch (IOException ex)
                {
                    _logger.LogWarning(ex, "Could not delete locked directory (will skip): {Path}", dir);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to delete directory (will skip): {Path}", dir);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to enumerate directory for cleanup: {Path}", folderPath);
        }
    }

    /// <summary>
    /// Never throws: a locked file (IOException) and any other failure are both logged as warnings,
    /// so cleanup loops can continue.
    /// </summary>
    private void TryDeleteFile(string filePath)
    {
       try
       {
           var fileInfo = new FileInfo(filePath);
           if (fileInfo.IsReadOnly) fileInfo.IsReadOnly = false;
           File.Delete(filePath);
       }
       catch (IOException ex)
       {
           _logger.LogWarning(ex, "Could not delete locked file (will skip): {Path}", filePath);
       }
       catch (Exception ex)
       {
           _logger.LogWarning(ex, "Failed to delete file (will skip): {Path}", filePath);
       }
    }
    
    // --- Main Workflow Methods ---

    // 1. Show Dialog & Return Selected Files
    public async Task<FileMetadata[]> ShowFilePickerAsync()
    {
        // The dialog has to run on the UI thread, so it is marshalled through the dispatcher.
        // Cancelling yields an empty array, which ProcessSelectedFiles turns into an empty result.
        var fileNames = await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select Files",
                Multiselect = true
            };

            // Use current window as owner for proper DPI and modal behavior
            bool? result = dialog.ShowDialog(Application.Current.MainWindow);
            
            if (result != true)
            {
                _logger.LogInformation("User cancelled file picker.");
                return Array.Empty<string>();
            }
            return dialog.FileNames;
        });
        return ProcessSelectedFiles(fileNames);
    }
    
    /// <summary>
    /// Hash and TempPath are left null; only ProcessAndCacheFileAsync fills them. If any one file
    /// can't be read, for example because it was deleted after selection, FileInfo.Length throws
    /// and the whole selection becomes an empty array.
    /// </summary>
    private FileMetadata[] ProcessSelectedFiles(string[] fileNames)
    {
        try
        {
            var files = new List<FileMetadata>();
            foreach (var path in fileNames)
            {
                var info = new FileInfo(path);
                files.Add(new FileMetadata(
                    path, info.Name, info.Length, null, null
                ));
            }
            _logger.LogInformation("User selected {FileCount} files.", files.Count);
            return files.ToArray();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get file path.");
            return Array.Empty<FileMetadata>();
        }
    }

    // 2. Async Processing & Caching (Returns Metadata with TempPath)
    public async Task<FileMetadata?> ProcessAndCacheFileAsync(string originalPath, string taskId)
    {
        // Registered under taskId so that CancelTask can reach it while the copy or hash is
        // awaited.
        var cts = new CancellationTokenSource();
        _activeTasks.TryAdd(taskId, cts);
        // Declared outside the try so the catch blocks can delete the staged copy when hashing
        // fails or is cancelled. If staging itself throws, this stays null, because
        // StageFileForProcessingAsync has already removed its partial file.
        string? tempPath = null;

        try
        {   
            // Get metadata
            var originalFileInfo = new FileInfo(originalPath);
            
            // Stage file (Async Copy)
            tempPath = await StageFileForProcessingAsync(originalPath, cts.Token);

            // Hash the Temp File
            var hash = await ComputeFileHashAsync(tempPath, cts.Token);
            
            // Return metadata with IDs and TempPath (NO Commit yet)
            return new FileMetadata(
                Path: originalPath,
                Name: originalFileInfo.Name,
                Size: originalFileInfo.Length,
                Hash: hash,
                TempPath: tempPath);
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("File processing cancelled by user: {Path}", originalPath);
            if (tempPath is not null) TryDeleteFile(tempPath);
            // Rethrown so that the caller sees the cancellation and produces no metadata.
            throw;
        }
        catch (Exception)
        {
            if (tempPath is not null) TryDeleteFile(tempPath);
            throw;
        }
        finally
        {
            // Also runs on success: the staged .tmp is kept for FinalizeUpload, but the token
            // source is no longer needed.
            if (_activeTasks.TryRemove(taskId, out var removedCts))
                removedCts.Dispose();
        }
    }

    // 3. Finalize Upload (Success -> Move to Cache, Fail -> Delete Temp)
    public void FinalizeUpload(string fileHash, string filePath, bool success)
    {
        // filePath is expected to be the TempPath from ProcessAndCacheFileAsync, and fileHash its
        // hash, which becomes the cache file name. Either outcome takes the file out of the
        // staging folder. When the hash is already cached, the existing file is kept and the new
        // copy dropped, since the name stands for the content. Errors are logged and not rethrown.
        try
        {
            if (!File.Exists(filePath))
            {
                _logger.LogWarning("No temp file found for hash {Hash} at path {Path}", fileHash, filePath);
                return;
            }

            var cachePath = Path.Combine(_localAttachmentsFolder, fileHash);

            if (success)
            {
                // SUCCESS: Move Temp -> Cache
                if (!File.Exists(cachePath))
                {
                    File.Move(filePath, cachePath);
                    _logger.LogInformation("Upload successful, moved file to cache: {Hash}", fileHash);
                }
                else
                {
                    TryDeleteFile(filePath);
                    _logger.LogInformation("File already exists in cache, discarded temp file: {Hash}", fileHash);
                }
            }
            else
            {
                // FAIL: Delete Temp
                TryDeleteFile(filePath);
                _logger.LogInformation("Upload failed/cancelled, temp file removed: {Hash}", fileHash);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Upload failed for hash {Hash}", fileHash);
        }
    }

    private async Task<string> StageFileForProcessingAsync(string originalPath, CancellationToken token)
    {
        var tempFileName = Guid.NewGuid() + ".tmp";
        var tempPath = Path.Combine(_uploadTempFolder, tempFileName);
        
        try
        {
            const int bufferSize = 4096;
            // Both streams are declared inside the try, so they are closed before a catch block
            // deletes the partial file; an open handle would make that delete fail. CreateNew
            // refuses to overwrite an existing name, and FileShare.None keeps the temp file
            // exclusive while the copy runs.
            await using var sourceStream = new FileStream(originalPath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize, FileOptions.Asynchronous);
            await using var destStream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, bufferSize, FileOptions.Asynchronous);
            await sourceStream.CopyToAsync(destStream, token);
            return tempPath;
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("File staging cancelled by user: {Path}", originalPath);
            TryDeleteFile(tempPath);
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to stage file for processing: {Path}", originalPath);
            TryDeleteFile(tempPath);
            throw;
        }
    }

    /// <summary>
    /// Applies the same move-or-discard rule as the success branch of FinalizeUpload, but without a
    /// catch, so a failing move throws to the caller.
    /// </summary>
    private void CommitTempFileToCache(string tempPath, string cachePath)
    {
        var fileName = Path.GetFileName(cachePath);
        
        if (File.Exists(cachePath))
        {
            _logger.LogWarning("{FileName} already exists. Discarding temp copy.", fileName);
            TryDeleteFile(tempPath);
            return;
        }

        File.Move(tempPath, cachePath);
        _logger.LogInformation("Committed new file to cache: {FileName}", fileName);
    }
    
    // --- Downstream Methods (Open/Check) ---

    public bool OpenFile(string fileHash, string originalFileName)
    {
        // Validates the cache path, builds a preview path under the hash, makes sure a matching
        // copy exists there, then passes it to the shell. The copy carries the original file name,
        // so the shell chooses an application by its extension, which the hash-named cache file
        // lacks. Any exception, including an ArgumentException from GetPreviewFilePath, becomes
        // false.
        try
        {
            var cachedPath = GetValidatedCachedPath(fileHash);
            if (string.IsNullOrEmpty(cachedPath) || !File.Exists(cachedPath))
            {
                _logger.LogError("OpenFile failed: Cached file not found at {Path}", cachedPath);
                return false;
            }

            var previewFilePath = GetPreviewFilePath(fileHash, originalFileName);

            if (!EnsurePreviewFileExists(cachedPath, previewFilePath, fileHash))
                return false;

            OpenPreview(previewFilePath);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to open file: {FileHash} as {OriginalName}", fileHash, originalFileName);
            return false;
        }
    }

    /// <summary>
    /// Both segments are resolved to full paths, and each must sit directly inside its parent,
    /// compared without case. For example, a hash of ".." resolves to the parent of the preview
    /// root and is rejected. The hash folder is created as a side effect.
    /// </summary>
    private string GetPreviewFilePath(string fileHash, string originalFileName)
    {
        var previewRoot = Path.GetFullPath(_previewTempFolder);
        var previewDirectory = Path.GetFullPath(Path.Combine(previewRoot, fileHash));
        if (!string.Equals(Path.GetDirectoryName(previewDirectory), previewRoot, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Invalid file hash for preview.", nameof(fileHash));
        }

        // GetFileName drops any directory part, so a name like "a\b.txt" becomes "b.txt".
        var fileName = Path.GetFileName(originalFileName);
        if (string.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException("Invalid file name for preview.", nameof(originalFileName));
        }

        var previewFilePath = Path.GetFullPath(Path.Combine(previewDirectory, fileName));
        // A name of ".." survives GetFileName but resolves above the hash folder, so it is caught
        // here.
        if (!string.Equals(Path.GetDirectoryName(previewFilePath), previewDirectory, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Invalid file name for preview.", nameof(originalFileName));
        }

        Directory.CreateDirectory(previewDirectory);
        return previewFilePath;
    }

    private bool EnsurePreviewFileExists(string sourcePath, string previewPath, string expectedHash)
    {
        // Case 1: New preview
        if (!File.Exists(previewPath))
        {
            return TryCreateNewPreview(sourcePath, previewPath);
        }

        // Case 2: Verify / Reuse
        return TryUpdateExistingPreview(sourcePath, previewPath, expectedHash);
    }

    private bool TryCreateNewPreview(string sourcePath, string previewPath)
    {
        _logger.LogInformation("Creating new preview file: {Path}", previewPath);
        try
        {
            File.Copy(sourcePath, previewPath);
            // Setting IsReadOnly on this FileInfo writes the attribute to the new copy. Any edit
            // that did get through would make the copy fail the hash check in
            // TryUpdateExistingPreview, and it would be replaced.
            new FileInfo(previewPath)
            {
                IsReadOnly = true
            };
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create preview file at {Path}", previewPath);
            return false;
        }
    }

    /// <summary>
    /// An existing preview is hashed again and copied over from the cache when its hash differs
    /// from the expected one or can't be computed.
    /// </summary>
    private bool TryUpdateExistingPreview(string sourcePath, string previewPath, string expectedHash)
    {
        bool needsOverwrite = false;
        try
        {
            if (!ComputeFileHash(previewPath).Equals(expectedHash, StringComparison.OrdinalIgnoreCase))
            {
                needsOverwrite = true;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not calculate hash of existing preview. Assuming overwrite needed.");
            needsOverwrite = true;
        }

        if (needsOverwrite)
        {
            TryOverwritePreview(sourcePath, previewPath);
        }
        
        return true; // Always return true, even if we couldn't overwrite (we use the existing one)
    }

    private void TryOverwritePreview(string sourcePath, string previewPath)
    {
        _logger.LogInformation("Preview file stale or unverified. Attempting overwrite.");
        try
        {
            var fileInfo = new FileInfo(previewPath);
            // Read-only has to be cleared before File.Copy can overwrite, and it is set again
            // afterwards.
            if (fileInfo.IsReadOnly) fileInfo.IsReadOnly = false;
                
            File.Copy(sourcePath, previewPath, overwrite: true);
            fileInfo.IsReadOnly = true;
        }
        catch (IOException ex)
        {
            // An IOException here typically means the preview is still open in another
            // application.
            _logger.LogWarning(ex, "Preview file is locked. Skipping overwrite and attempting to open existing file.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to overwrite preview file. Attempting to open existing file.");
        }
    }

    /// <summary>
    /// With UseShellExecute the path goes to the shell, which opens it with the application
    /// associated with its extension.
    /// </summary>
    private static void OpenPreview(string filePath)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = filePath,
            UseShellExecute = true
        };
        Process.Start(startInfo);
    }
    
    /// <summary>
    /// Unlike IsFileAvailable and DeleteCachedFile, this returns the combined path without
    /// GetValidatedCachedPath and without checking that the file exists.
    /// </summary>
    public string? GetCachedFilePathByHash(string fileHash)
    {
        return Path.Combine(_localAttachmentsFolder, fileHash);
    }
    
    public bool IsFileAvailable(string fileHash)
    {
        // A rejected hash gives null, and File.Exists(null) returns false, so an invalid hash
        // reads as unavailable.
        var cachedPath = GetValidatedCachedPath(fileHash);
        return File.Exists(cachedPath);
    }

    /// <summary>
    /// Used to check previews. It gives the same lowercase hex form as ComputeFileHashAsync, two
    /// digits per byte and 64 characters for SHA-256, so results compare directly with cache file
    /// names.
    /// </summary>
    private string ComputeFileHash(string filePath)
    {
        try
        {
            using var sha256 = SHA256.Create();
            using var stream = File.OpenRead(filePath);
            var hashBytes = sha256.ComputeHash(stream);
            var sb = new StringBuilder();
            foreach (var b in hashBytes) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
        catch (FileNotFoundException ex)
        {
            _logger.LogError(ex, "File not found at: {Path}", filePath);
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to calculate hash for file: {Path}", filePath);
            throw;
        }
    }
    
    private async Task<string> ComputeFileHashAsync(string filePath, CancellationToken token)
    {
        try
        {
            using var sha256 = SHA256.Create();
            await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.Asynchronous);
            var hashBytes = await sha256.ComputeHashAsync(stream, token);
            // Lowercased so the hash matches ComputeFileHash's "x2" output and the cache file
            // names built from it.
            return Convert.ToHexString(hashBytes).ToLowerInvariant();
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("Hash calculation cancelled for file: {Path}", filePath);
            throw;
        }
        catch (FileNotFoundException ex)
        {
            _logger.LogError(ex, "File not found at: {Path}", filePath);
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to calculate hash for file: {Path}", filePath);
            throw;
        }
    }

    /// <summary>
    /// Validates that the resulting path is strictly within the attachments folder.
    /// Prevents Directory Traversal attacks (e.g. "..\..\Windows\System32\cmd.exe").
    /// </summary>
    private string? GetValidatedCachedPath(string cachedFileName)
    {
        // Joins the name to the cache folder, then GetFullPath resolves ".." segments, and the
        // result must begin with the cache folder path. Empty input, a name that escapes, or a
        // path GetFullPath rejects all return null.
        if (string.IsNullOrWhiteSpace(cachedFileName)) 
        {
            _logger.LogWarning("GetValidatedCachedPath called with empty filename.");
            return null;
        }
        
        try 
        {
            // 1. Resolve absolute path
            var fullPath = Path.GetFullPath(Path.Combine(_localAttachmentsFolder, cachedFileName));
            
            // 2. Security Check: Ensure it starts with the attachments folder
            if (!fullPath.StartsWith(_localAttachmentsFolder, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogError("Path validation failed: Path traversal detected. Attempted path: {Path}", cachedFileName);
                return null;
            }
            
            return fullPath;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Path validation failed for: {Path}", cachedFileName);
            return null;
        }
    }
}
