/*
 * Stores pending download requests as JSON files in a download folder and reads them back by id,
 * with expiry. CreateDownload writes the serialized model to a file named by a new GUID,
 * GetDownload and ExtendDownload map an id back to that file through GetDownloadFilePath, and
 * DeleteExpiredDownloads sweeps the folder. Expiry is judged from file timestamps alone:
 * ExtendDownload refreshes the last write time, while the creation time caps how long extensions
 * can keep a file alive. Each file operation here runs inside an AccessStorageFolder scope
 * obtained from FolderProvider.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers
{
    using System;
    using System.IO;

    using Framework.Core;

    using Framework.Security.Providers;

    using Framework.Configuration;

    using log4net;

    using Newtonsoft.Json;

    using Contracts.Attachment;

    public class FolderDownloadProvider : IDownloadProvider
    {
        #region Constructors
        public FolderDownloadProvider(IFolderProvider folderProvider
                                     ,AttachmentServiceConfig configSettings)
        {
            FolderProvider = folderProvider;
            ConfigSettings = configSettings;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Supplies both the download folder path and the storage access scope used around every
        /// file operation.
        /// </summary>
        public IFolderProvider FolderProvider { get; set; }
        
        public AttachmentServiceConfig ConfigSettings { get; set; }

        #endregion

        #region Public Member Functions

        /// <summary>
        /// Returns the bare GUID id unless returnUri is true, in which case a base URI is prefixed;
        /// attachmentActivityId and deviceId only affect that URI.
        /// </summary>
        public string CreateDownload(CreateDownloadModel attachment, int attachmentActivityId, bool returnUri = false, string deviceId = null)
        {
            Log.TraceBegin();

            if (attachment == null)
            {
                throw new ArgumentNullException(nameof(attachment));
            }
            
            var downloadPath = FolderProvider.GetDownloadPath();

            // Create the download ID.
            string downloadId = Guid.NewGuid().ToString();
            string downloadUri = downloadId;

            // Serialise the save details.
            string attachmentDetails = JsonConvert.SerializeObject(attachment);
            
            using (FolderProvider.AccessStorageFolder(false))
            {
                File.WriteAllText(Path.Combine(downloadPath, downloadId), attachmentDetails);
            }
            
            if (returnUri)
            {
                // A positive activity id picks DownloadUri; otherwise the standalone URI is used
                // with its literal text deviceId replaced by the deviceId argument. For example, a
                // base of api/downloads and id abc gives api/downloads/abc, since AddForwardSlash
                // supplies the missing slash.
                downloadUri = (attachmentActivityId > 0
                                    ? AddForwardSlash(ConfigSettings.DownloadUri)
                                    : AddForwardSlash(ConfigSettings.StandaloneRCDownloadUri.Replace("deviceId", deviceId))) + downloadId;
            }

            Log.TraceEnd();

            return downloadUri;
        }

        /// <summary>
        /// Returns null rather than throwing when the file is missing or expired, so callers must
        /// check the result; only null or empty ids throw.
        /// </summary>
        public CreateDownloadModel GetDownload(string downloadId)
        {
            Log.TraceBegin();
            if (downloadId == null)
            {
                throw new ArgumentNullException(nameof(downloadId));
            }
            
            if (downloadId.Length == 0)
            {
                throw new ArgumentException("No download id specified.", nameof(downloadId));
            }

            CreateDownloadModel download = null;
            string filePath = GetDownloadFilePath(downloadId);

            using (FolderProvider.AccessStorageFolder(false))
            {
                if (File.Exists(filePath))
                {
                    if (!IsDownloadExpired(filePath))
                    {                        
                        download = JsonConvert.DeserializeObject<CreateDownloadModel>(File.ReadAllText(filePath));
                        // The stored file name is passed through SanitizedFileName before the
                        // model is returned.
                        download.FileName = download.FileName.SanitizedFileName();
                    }
                    else
                    {
                        Log.DebugFormat("Download {0} expired", downloadId);
                    }
                }
                else
                {
                    Log.DebugFormat("Download {0} does not exist", downloadId);
                }
            }

            Log.TraceEnd();
            return download;
        }

        /// <summary>
        /// Touching the last write time restarts the DownloadExpiryTimeSpan window but leaves the
        /// creation time alone, so repeated extensions still stop working once
        /// DownloadMaxExtensionTimeSpan has passed since creation. A missing or already expired
        /// download raises NotFoundException.
        /// </summary>
        public void ExtendDownload(string downloadId)
        {
            Log.TraceBegin();

            if (downloadId == null)
            {
                throw new ArgumentNullException(nameof(downloadId));
            }
           
            if (downloadId.Length == 0)
            {
                throw new ArgumentException("No download id specified.", nameof(downloadId));
            }

            var filePath = GetDownloadFilePath(downloadId);
            using (FolderProvider.AccessStorageFolder(false))
            {
                if (File.Exists(filePath) && !IsDownloadExpired(filePath))
                {
                    File.SetLastWriteTimeUtc(filePath, DateTime.UtcNow);
                }
                else
                {
                    throw new NotFoundException("Download does not exist.");
                }
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Deletes every file in the download folder that IsDownloadExpired reports as expired;
        /// unexpired files are left in place.
        /// </summary>
        public void DeleteExpiredDownloads()
        {
            Log.TraceBegin();

            var path = FolderProvider.GetDownloadPath();
            using (FolderProvider.AccessStorageFolder(false))
            {
                var files = Directory.GetFiles(path);
                if (!files.IsNullOrEmpty())
                {
                    foreach (var file in files)
                    {
                        if (IsDownloadExpired(file))
                        {
                            Log.DebugFormat("Deleting file {0}", file);
                            
                            File.Delete(file);
                        }
                    }
                }
                else
                {
                    Log.DebugFormat("No files in {0}", path);
                }
            }

            Log.TraceEnd();
        }
        #endregion

        #region Private Member Functions

        /// <summary>
        /// Resolves the id against the full download folder path and rejects any id that would not
        /// land strictly inside it. With base C:\dl\, an id of ..\x resolves to C:\x and fails the
        /// prefix test, while an id of . resolves to C:\dl, shorter than the base, and fails the
        /// length test.
        /// </summary>
        private string GetDownloadFilePath(string downloadId)
        {
            string downloadPath = FolderProvider.GetDownloadPath();
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(downloadPath) ? "." : downloadPath);
            if (!Path.EndsInDirectorySeparator(basePath))
            {
                // The trailing separator makes the prefix test exact, so a sibling folder such as
                // C:\dl2 cannot pass as starting with C:\dl.
                basePath += Path.DirectorySeparatorChar;
            }

            string filePath = Path.GetFullPath(Path.Combine(basePath, downloadId));
            if (filePath.Length <= basePath.Length || !filePath.StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new ArgumentException("Invalid download id.", nameof(downloadId));
            }

            return filePath;
        }

        private bool IsDownloadExpired(string filePathName)
        {
            DateTime createdDateTime = File.GetCreationTimeUtc(filePathName);
            DateTime lastWriteDateTime = File.GetLastWriteTimeUtc(filePathName);
            // Expired if idle too long or too old overall. With a 30-minute expiry and a 24-hour
            // maximum, a file last written 10 minutes ago but created 25 hours ago is expired by
            // the second test.
            return ((DateTime.UtcNow - lastWriteDateTime) > ConfigSettings.DownloadExpiryTimeSpan) ||
                                ((DateTime.UtcNow - createdDateTime) > ConfigSettings.DownloadMaxExtensionTimeSpan);
        }

        private static string AddForwardSlash(string downloadBaseUri)
        {
            // Ordinal test for one trailing slash; a base that already ends with one is returned
            // unchanged.
            if (!downloadBaseUri.EndsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                downloadBaseUri = downloadBaseUri + "/";
            }
            
            return downloadBaseUri;
        }

        #endregion

        #region Private Attributes

        private static readonly ILog Log = LogManager.GetLogger(typeof(FolderDownloadProvider));

        #endregion
    }
}
