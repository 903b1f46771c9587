/*
 * Resolves the attachment download and upload directories from AttachmentServiceConfig and makes
 * sure each one exists. GetPath expands environment variables, anchors a relative path at the
 * directory of the executing assembly, and creates a missing folder while a storage-access scope
 * from the directory accessor service is held. A setting of "Uploads" thus becomes "<assembly
 * folder>\Uploads", while a rooted path is kept as expanded.
 */
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.Framework.Core;
using System;
using System.IO;
using System.Reflection;

namespace Dratavo.DorriRo.Framework.Security.Providers
{
    public class FolderProvider : IFolderProvider
    {
        private readonly IDirectoryAccessorService _directoryAccessorService;

        public FolderProvider(AttachmentServiceConfig configSettings, IDirectoryAccessorService directoryAccessorService)
        {
            ConfigSettings = configSettings;
            _directoryAccessorService = directoryAccessorService;
        }

        public AttachmentServiceConfig ConfigSettings { get; set; }

        public string GetDownloadPath()
        {
            return GetPath(ConfigSettings.DownloadStorageDirectory);
        }

        public string GetUploadPath()
        {
            return GetPath(ConfigSettings.UploadStorageDirectory);
        }

        public IDisposable AccessStorageFolder(bool shouldThrowOnFailure = false)
        {
            return _directoryAccessorService.AccessStorageFolder(shouldThrowOnFailure);
        }

        private string GetPath(string path)
        {
            path = Environment.ExpandEnvironmentVariables(path);
            if (!Path.IsPathRooted(path))
            {
                string rootPath = null;
                // rootPath is null just above, so this branch is always taken.
                if (string.IsNullOrWhiteSpace(rootPath))
                {
                    // Going through Uri and LocalPath turns the assembly location into a plain
                    // local file-system path.
                    rootPath = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).LocalPath;
                }

                path = Path.Combine(rootPath, path);
            }

            // The scope is opened with shouldThrowOnFailure left false and is disposed right after
            // the existence check and creation.
            using (AccessStorageFolder())
            {
                if (!Directory.Exists(path))
                {
                    // The creation outcome is discarded, so the path is returned even if the
                    // folder could not be made.
                    DirectoryExtension.TryCreateDirectory(path, out _);
                }
            }

            return path;
        }
    }
}
