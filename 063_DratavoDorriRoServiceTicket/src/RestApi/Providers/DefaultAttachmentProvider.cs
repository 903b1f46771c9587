/*
 * Stores uploaded files and serves them back, either as a single stream or bundled into an
 * in-memory zip. CreateAttachment reads the multipart request body and takes the first section
 * that carries a file name. It buffers that section and writes it under a fresh GUID in the upload
 * folder, returning that GUID with the original name and byte count. Every disk access in this
 * class runs inside a scope from FolderProvider.AccessStorageFolder, and paths are always
 * UploadsPath combined with an attachment id. Upload failures go through HandleExceptions, which
 * logs them, removes the file named by StreamProvider.UniqueFileName on some paths, and rethrows
 * or translates them; thumbnail work is delegated to the injected IThumbnailProvider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.Caching;
using System.Security.AccessControl;
using System.Threading;
using System.Text;
using log4net;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Http;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Service.Contracts.Attachment;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers.Transformations;
using Dratavo.DorriRo.Service.Ticket.RestApi.Properties;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers
{
    public class
        DefaultAttachmentProvider : IAttachmentProvider
    {
        /// <summary>
        /// Keeps the low 16 bits of an HResult, where a wrapped Win32 error code sits; for example
        /// 0x8007007B &amp; 0xFFFF gives 0x7B, which equals ErrorInvalidName.
        /// </summary>
        private const int ErrorMask = 0xFFFF;

        /// <summary>
        /// The actual ERROR_INVALID_NAME value in decimal is 123.
        /// </summary>
        private const int ErrorInvalidName = 123; // Source: http://msdn.microsoft.com/en-us/library/windows/desktop/ms681381(v=VS.85).aspx

        private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultAttachmentProvider));
        /// <summary>
        /// Collaborators are set once here and never replaced; StreamProvider is read only for the
        /// cleanup name in HandleExceptions.
        /// </summary>
        public DefaultAttachmentProvider(UniqueMultipartFormDataStreamProvider streamProvider,
            IFolderProvider folderProvider, IThumbnailProvider thumbnailProvider)
        {
            StreamProvider = streamProvider;
            FolderProvider = folderProvider;
            ThumbnailProvider = thumbnailProvider;
        }

        private UniqueMultipartFormDataStreamProvider StreamProvider { get; set; }
        private IFolderProvider FolderProvider { get; set; }
        /// <summary>
        /// Evaluated on every use rather than stored, so each path build asks FolderProvider again.
        /// </summary>
        private string UploadsPath => FolderProvider.GetUploadPath();
        private IThumbnailProvider ThumbnailProvider { get; set; }

        /// <inheritdoc />
        public async System.Threading.Tasks.Task<AttachmentModel> CreateAttachment(HttpRequest request,
            CancellationToken cancellationToken)
        {
            // Only the first section whose Content-Disposition parses and has a non-empty file
            // name is stored; sections before it are skipped, later ones are never read, and a
            // body with no such section yields null. Any exception goes to HandleExceptions, which
            // rethrows on every path except cancellation, so null is also returned after a
            // cancelled upload.
            try
            {
                // The boundary comes from the Content-Type parameter with surrounding quotes
                // removed, and MultipartReader splits the body on it.
                string boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(request.ContentType).Boundary).Value;
                MultipartReader reader = new MultipartReader(boundary, request.Body);
                MultipartSection section = await reader.ReadNextSectionAsync(cancellationToken);

                while (section != null)
                {
                    if (ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var header))
                    {
                        if (!string.IsNullOrEmpty(header.FileName.Value))
                        {
                            // Normalizing to composed form means the validity check and the
                            // returned FileName both see one code point sequence, even when a
                            // client sends the name decomposed.
                            string fileName = header.FileName.Value.Normalize(NormalizationForm.FormC);
                            if (!fileName.IsValidFilename())
                            {
                                // HandleExceptions logs and rethrows this without deleting
                                // anything, and at this point nothing has been written yet.
                                throw new ControlCharsInFileNameException();
                            }
                            // The stored file is named only by this GUID; the client's name never
                            // becomes part of the disk path and is kept only in the returned
                            // model.
                            string randomFileName = Guid.NewGuid().ToString();
                            byte[] fileBytes;
                            // The whole section is buffered in memory before any file is created,
                            // so fileSize is the exact byte count and a copy that is cancelled
                            // leaves nothing on disk.
                            using (MemoryStream ms = new MemoryStream())
                            {
                                await section.Body.CopyToAsync(ms, cancellationToken);
                                fileBytes = ms.ToArray();
                            }
                            int fileSize = fileBytes.Length;

                            using (FolderProvider.AccessStorageFolder(false))
                            {
                                string filePath = Path.Combine(UploadsPath, randomFileName);

                                // FileMode.Create overwrites any existing file of that name, and
                                // FileShare.None keeps other openers out until the write finishes.
                                await using (FileStream fileStream =
                                             new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    await fileStream.WriteAsync(fileBytes, cancellationToken);
                                }

                                // Runs after the write stream is closed but while the storage
                                // scope is still open, handing the new file and the listed rights
                                // to FilePermissionsUpdater.
                                FilePermissionsUpdater.UpdateFile(filePath,
                                    FileSystemRights.ListDirectory
                                        | FileSystemRights.CreateFiles
                                        | FileSystemRights.AppendData
                                        | FileSystemRights.ReadExtendedAttributes
                                        | FileSystemRights.WriteExtendedAttributes
                                        | FileSystemRights.ReadAttributes
                                        | FileSystemRights.WriteAttributes
                                        | FileSystemRights.ReadPermissions);
                            }

                            return new AttachmentModel
                            {
                                AttachmentId = randomFileName,
                                FileName = fileName,
                                FileSize = fileSize
                            };

                        }
                    }

                    section = await reader.ReadNextSectionAsync(cancellationToken);
                }
            }
            catch (Exception exception)
            {
                HandleExceptions(exception, cancellationToken);
            }

            return null;
        }

        /// <summary>
        /// Cancellation is tested first, so an OperationCanceledException, or any error raised
        /// after the token was signalled, never reaches the type checks below.
        /// </summary>
        private void HandleExceptions(Exception exception, CancellationToken cancellationToken)
        {
            if (exception is OperationCanceledException
                || cancellationToken.IsCancellationRequested)
            {
                Log.Info("Upload cancelled", exception);

                // Cleanup uses StreamProvider.UniqueFileName, then the exception is swallowed and
                // the caller receives null.
                DeleteAttachment(StreamProvider.UniqueFileName);
                return;
            }
            else if (exception is IOException)
            {
                // A wrapped ERROR_INVALID_NAME means the path syntax was rejected and is rethrown
                // as is; any other IOException reaches the client as an exceeded upload size
                // through InvalidInputException.
                if ((exception.HResult & ErrorMask) == ErrorInvalidName)
                {
                    Log.Error("Invalid File / Directory syntax", exception);
                    throw exception;
                }
                else
                {
                    Log.Error("Upload max file size exceeded", exception);
                    throw new InvalidInputException(Properties.Resources.Error_MaxUploadSizeExceeded);
                }
            }
            else if (exception is ControlCharsInFileNameException)
            {
                Log.Error(exception.Message);
                throw exception;
            }
            else
            {
                Log.Error("Unknown error during upload", exception);
            }

            // Reached only for exception types not matched above: they are logged, the file is
            // removed, and the exception is rethrown.
            DeleteAttachment(StreamProvider.UniqueFileName);
            throw exception;
        }

        /// <inheritdoc />
        public Stream GetAttachment(string attachmentId)
        {
            // Returns an open read stream the caller must dispose, or null when no file exists for
            // the id; FileShare.Read lets other readers open the same file at once. Null and empty
            // ids are rejected before any disk access.
            Log.TraceBegin();

            ArgumentNullException.ThrowIfNull(attachmentId, nameof(attachmentId));

            if (attachmentId.Length == 0)
            {
                throw new ArgumentException(
                    Resources.DefaultThumbnailProviderl_no_attachment_specified, nameof(attachmentId));
            }


            Stream content = null;

            using (FolderProvider.AccessStorageFolder(false))
            {
                string attachmentPath = Path.Combine(UploadsPath, attachmentId);
                if (File.Exists(attachmentPath))
                {
                    content = File.Open(attachmentPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
            }

            Log.TraceEnd();
            return content;
        }

        /// <inheritdoc />
        public Stream GetAttachments(IEnumerable<SingleFileDownloadModel> files)
        {
            // Builds a zip in memory from the listed attachments. Ids with no file on disk are
            // logged and skipped, so the archive can hold fewer entries than requested. A null or
            // empty id makes GetAttachment throw.
            Log.TraceBegin();

            ArgumentNullException.ThrowIfNull(files, nameof(files));

            // Holds the entry names already used in this archive, so that two files with the same
            // name become distinct entries.
            HashSet<string> fileNames = new HashSet<string>();

            MemoryStream outputStream = new MemoryStream();

            // leaveOpen is true, so disposing the archive, which writes the zip's central
            // directory, still leaves outputStream usable.
            using (ZipArchive archive = new ZipArchive(outputStream, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    using (var sourceStream = GetAttachment(file.AttachmentId))
                    {
                        if (sourceStream != null)
                        {
                            var uniqueFileName = GetUniqueFileName(file.FileName, fileNames);

                            Log.DebugFormat(CultureInfo.InvariantCulture,
                                "Adding attachment - id:{0}, fileName:{1}, uniqueFileName:{2}", file.AttachmentId,
                                file.FileName, uniqueFileName);
                            using (Stream archiveStream = archive.CreateEntry(uniqueFileName).Open())
                            {
                                sourceStream.CopyTo(archiveStream);
                            }
                        }
                        else
                        {
                            Log.ErrorFormat(CultureInfo.InvariantCulture,
                                "Attachment was not returned - id:{0}, fileName:{1}", file.AttachmentId,
                                file.FileName);
                        }
                    }
                }
            }

            // Rewound after the archive is complete so the caller reads the whole zip from its
            // first byte; the caller owns and disposes the stream.
            outputStream.Seek(0, SeekOrigin.Begin);

            Log.TraceEnd();
            return outputStream;
        }

        /// <summary>
        /// Removes the cached thumbnails first and then the file itself; a file that is already
        /// gone is only logged as a warning, not thrown.
        /// </summary>
        private void DeleteAttachment(string attachmentId)
        {
            Log.TraceBegin();

            ArgumentNullException.ThrowIfNull(attachmentId, nameof(attachmentId));

            if (attachmentId.Length == 0)
            {
                throw new ArgumentException(
                    Resources.DefaultThumbnailProviderl_no_attachment_specified, nameof(attachmentId));
            }

            using (FolderProvider.AccessStorageFolder(false))
            {
                ThumbnailProvider.DeleteThumbnails(attachmentId);

                string attachmentPath = Path.Combine(UploadsPath, attachmentId);
                if (File.Exists(attachmentPath))
                {
                    File.Delete(attachmentPath);
                }
                else
                {
                    Log.WarnFormat("Attachment {0} does not exist in {1}.", attachmentId, UploadsPath);
                }
            }

            Log.TraceEnd();
        }

        /// <inheritdoc/>
        public Stream GetThumbnail(string attachmentId, string attachmentFileName, int? widthValue, int? heightValue)
        {
            return ThumbnailProvider.GetThumbnail(attachmentId, attachmentFileName, widthValue, heightValue);
        }

        /// <inheritdoc />
        public Stream GetDefaultThumbnail(int? width, int? height)
        {
            return ThumbnailProvider.GetDefaultThumbnail(width, height);
        }

        /// <inheritdoc />
        public bool AttachmentExists(string attachmentId)
        {
            // Applies the same id checks as GetAttachment, but opens the storage scope with true
            // instead of the false used elsewhere in this class.
            ArgumentNullException.ThrowIfNull(attachmentId, nameof(attachmentId));

            if (attachmentId.Length == 0)
            {
                throw new ArgumentException(
                    Resources.DefaultThumbnailProviderl_no_attachment_specified, nameof(attachmentId));
            }

            using (FolderProvider.AccessStorageFolder(true))
            {
                string attachmentPath = Path.Combine(UploadsPath, attachmentId);
                return File.Exists(attachmentPath);
            }
        }

        /// <summary>
        /// The first use of a name is kept as is, and each repeat gets a GUID before the extension,
        /// so a second "report.pdf" becomes "report_&lt;guid&gt;.pdf". The set's default comparer
        /// is case-sensitive, so "A.txt" and "a.txt" both stay unchanged.
        /// </summary>
        private static string GetUniqueFileName(string fileName, HashSet<string> fileNames)
        {
            Log.TraceBegin();
            ArgumentNullException.ThrowIfNull(fileName, nameof(fileName));
            ArgumentNullException.ThrowIfNull(fileNames, nameof(fileNames));

            Log.DebugFormat("Initial fileName:{0}", fileName);

            if (fileNames.Contains(fileName))
            {
                fileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}{2}",
                    Path.GetFileNameWithoutExtension(fileName),
                    Guid.NewGuid(), Path.GetExtension(fileName));
                Log.DebugFormat("Updated fileName:{0}", fileName);
            }

            fileNames.Add(fileName);

            Log.TraceEnd();
            return fileName;
        }
    }
}
