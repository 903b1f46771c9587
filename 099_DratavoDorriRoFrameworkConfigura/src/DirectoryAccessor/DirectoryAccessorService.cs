using log4net;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor
{
    /// <summary>
    /// Prepares access to directory on the filesystem, prior to document download or upload.
    ///
    /// Client software is required to dispose the returned accessor once document transfer is complete.
    /// It is recommended that the using pattern is applied.
    /// </summary>
    public class DirectoryAccessorService : IDirectoryAccessorService
    {
        /// <summary>
        /// Used when the stored setting leaves the cache lifetime unset; five minutes between
        /// re-reads of the settings.
        /// </summary>
        private const int DefaultCacheExpirationInMin = 5;

        /// <summary>
        /// One cache entry shared by every instance that uses the same cache, so all of them see
        /// the same folder and credentials until it expires.
        /// </summary>
        private const string CacheKey = "FileDirectoryAccessorConfig";

        private static readonly ILog Log = LogManager.GetLogger(typeof(DirectoryAccessorService));

        private IConfigurationProvider configurationProvider;

        private IEncryptionManager encryptionManager;

        private readonly IMemoryCacheWrapper memoryCache;

        /// <summary>
        /// Only the cache is checked for null here; a null provider or encryption manager fails
        /// later, on the first cache miss.
        /// </summary>
        public DirectoryAccessorService(IConfigurationProvider configurationProvider, IEncryptionManager encryptionManager, IMemoryCacheWrapper memoryCache)
        {
            this.configurationProvider = configurationProvider;
            this.encryptionManager = encryptionManager;
            this.memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
        }

        /// <summary>
        /// Prepares the file system for storage of an attachment - when the service instance is not disposed - access
        /// is retained to the Configuration Folder so that uploads/downloads can commence immediately
        /// </summary>
        /// <returns></returns>
        public IDisposable AccessStorageFolder(bool shouldThrowOnFailure = false)
        {
            // Comes from the cache, so a changed folder or password takes effect only after the
            // entry expires.
            var config = GetAccessorConfig();
            string storageFolder = config.StorageFolder;
            string userName = config.UserName;
            string password = config.Password;

            try
            {
                // A request that this check rejects gives null, with no exception and no log
                // entry, even when shouldThrowOnFailure is true.
                if (!Dratavo.DorriRo.Framework.Core.DirectoryAccessor.IsValidNetworkAccessRequest(storageFolder, userName, password))
                {
                    return null;
                }

                // Acquired before the listing test, so the listing runs with the new access in
                // place.
                var directoryAccessor = Dratavo.DorriRo.Framework.Core.DirectoryAccessor.AccessDirectory(storageFolder, userName, password, shouldThrowOnFailure);

                // perform a basic directory access test
                try
                {
                    TestDirectoryAccess(storageFolder);
                }
                catch
                {
                    directoryAccessor?.Dispose();
                    throw;
                }

                return directoryAccessor;
            }
            catch (Win32Exception ex)
            {
                Log.ErrorFormat("Exception when trying to access directory {0}. Error {1}", storageFolder, ex);
                // Network path could be unavailable, and that is fine in this case.
                if (shouldThrowOnFailure)
                {
                    throw;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.ErrorFormat("Unauthorized access aception to directory {0}. Error: {1}", storageFolder, ex);
                // Access is denied to the network path. This may be a misconfiguration,
                // however, the documents service should not prevent either read or write operations.
                if (shouldThrowOnFailure)
                {
                    throw;
                }
            }
            catch (IOException ex)
            {
                Log.ErrorFormat("Error testing accessing directory {0}. Error: {1}", storageFolder, ex);
                if (shouldThrowOnFailure)
                {
                    // for cases when unable to login with IdenitiyType.GroupType for domain users
                    throw;
                }
            }

            // Callers must handle null, which means either no access was needed or a failure was
            // logged and swallowed.
            return null;
        }

        /// <summary>
        /// Throws instead of returning null, so a missing configuration is never cached as an empty
        /// entry.
        /// </summary>
        public AttachmentServiceConfig GetAttachmentServiceConfig()
        {
            var config = configurationProvider.ReadConfiguration<AttachmentServiceConfig>();

            if (config == null)
            {
                throw new InvalidOperationException("AttachmentServiceConfig could not be fetched");
            }

            return config;
        }

        private FileDirectoryAccessorConfig GetAccessorConfig()
        {
            return memoryCache.GetOrCreate(CacheKey, cacheEntry =>
            {
                AttachmentServiceConfig attachmentServiceConfig = GetAttachmentServiceConfig();
                // The expiry comes from the freshly read settings; for example, a stored value of
                // 15 keeps the entry for fifteen minutes.
                cacheEntry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(attachmentServiceConfig.CacheExpirationTimeInMin ?? DefaultCacheExpirationInMin);

                return MapAccessorConfig(attachmentServiceConfig);
            });
        }

        /// <summary>
        /// Lists the files of the storage folder so that network failures are detected
        /// before the folder is used.
        /// </summary>
        /// <param name="storageFolder"></param>
        [SuppressMessage(
            "SonarQube",
            "S4487: Remove this usage of UnusedFiles",
            Justification = "Pure for testing facilities only.")]
        private void TestDirectoryAccess(string storageFolder)
        {
            Directory.GetFiles(storageFolder);
        }

        private FileDirectoryAccessorConfig MapAccessorConfig(AttachmentServiceConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // Despite its name, this variable holds the decrypted password, which is what the
            // accessor needs.
            string encryptedPassword = DecryptPassword(config.Password);

            return new FileDirectoryAccessorConfig
            {
                StorageFolder = config.StorageFolder,
                Password = encryptedPassword,
                UserName = config.UserName
            };
        }

        /// <summary>
        /// A null, empty or blank value gives null without touching the encryption key.
        /// </summary>
        private string DecryptPassword(string encryptedPassword)
        {
            if (string.IsNullOrWhiteSpace(encryptedPassword))
            {
                return null;
            }

            var encrytpionKey = encryptionManager.GetEncryptionKey(EncryptionKeyName.SmbAttachmentStorage);
            return encrytpionKey.Decrypt(encryptedPassword);
        }
    }
}
