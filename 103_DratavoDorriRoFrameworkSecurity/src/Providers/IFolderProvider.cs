using System;

namespace Dratavo.DorriRo.Framework.Security.Providers
{
    /// <summary>
    /// Gives the attachment upload and download folders and access to the storage folder.
    /// </summary>
    public interface IFolderProvider
    {
        string GetDownloadPath();

        string GetUploadPath();

        /// <summary>
        /// Opens access to the storage folder until the returned object is disposed.
        /// </summary>
        IDisposable AccessStorageFolder(bool shouldThrowOnFailure = false);
    }
}
