using System;

namespace Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor
{
    /// <summary>
    /// A service handling the common access assurance of the directory access
    /// - Proper Access Assurance (IOPatch).
    /// - Throws exception (IOPatch, AddAttachmentService).
    ///   - IOpatch will just ignore, but is important to log it for investigation.
    ///   - AddAttachmentService must abort the job and throw it further, but also return transaction lock reason.
    /// - To retriver access mapper configuration(Used by Task plugin cmdlets).
    /// </summary>
    public interface IDirectoryAccessorService
    {
        /// <summary>
        /// Prepares the file system for storage of an attachment - when the service instance is not disposed - access
        /// is retained to the Configuration Folder so that uploads/downloads can commence immediately
        /// </summary>
        /// <returns><see cref="IDisposable"/>to revoke directory access</returns>
        IDisposable AccessStorageFolder(bool shouldThrowOnFailure = false);

        /// <summary>
        /// Throws when no configuration can be read, instead of returning null.
        /// </summary>
        AttachmentServiceConfig GetAttachmentServiceConfig();
    }
}
