using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.Configuration
{
    /// <summary>
    /// Only members marked DataMember are serialized; the timespans, link addresses, credentials,
    /// cache timeout and storage paths stay out of the serialized form, while expiry is exposed as
    /// milliseconds instead.
    /// </summary>
    [DataContract]
    public class AttachmentServiceConfig
    {
        /// <summary>
        /// Folder names are relative to StorageFolder; the backslash separators are embedded in the
        /// constants, so Path.Combine does not normalize them.
        /// </summary>
        private const string c_chatFolderName = "Chat";
        /// <summary>
        /// Uploads sits under StorageFolder, and the chat folder nests one level below this one.
        /// </summary>
        private const string c_uploadFolderName = "Attachment\\Uploads";
        private const string c_downloadFolderName = "Attachment\\Downloads";

        /// <summary>
        /// Indicates maximum file size.
        /// </summary>
        [DataMember(Name = "maxFileSize")]
        [ConfigurationSetting("AttachmentServiceConfig.MaxFileSize", Required = true)]
        public int MaxFileSize { get; set; }

        /// <summary>
        /// Indicates maximum preview size.
        /// </summary>
        [DataMember(Name = "maxPreviewSize")]
        [ConfigurationSetting("AttachmentServiceConfig.MaxPreviewSize")]
        [DefaultValue(4)]
        public int MaxPreviewSize { get; set; }

        /// <summary>
        /// File download expiry time Support days, hours, minutes, seconds. Example: "2.00:00:00" for 2 days, "0:30:30" for 30 minutes 30 seconds
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.DownloadExpiryTimeSpan", Required = true)]
        public TimeSpan DownloadExpiryTimeSpan { get; set; }

        /// <summary>
        /// total milliseconds from DownloadExpiryTimeSpan
        /// </summary>
        [DataMember(Name = "downloadExpiryMilliseconds")]
        public double DownloadExpiryMilliseconds => DownloadExpiryTimeSpan.TotalMilliseconds;

        /// <summary>
        /// Maximum file download extention time. Support days, hours, minutes, seconds. Example: "2.00:00:00" for 2 days, "0:30:30" for 30 minutes 30 seconds
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.DownloadMaxExtensionTimeSpan", Required = true)]
        public TimeSpan DownloadMaxExtensionTimeSpan { get; set; }
        
        /// <summary>
        /// Pre-encoded download uri for download URL shortening.
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.DownloadUri", Required = true)]
        public string DownloadUri { get; set; }

        /// <summary>
        /// Pre-encoded download uri for Standalone RC.
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.StandaloneRCDownloadUri", Required = true)]
        public string StandaloneRCDownloadUri { get; set; }

        /// <summary>
        /// User name for accessing URL source. (Optional)
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.UserName", Required = false)]
        public string UserName { get; set; }

        /// <summary>
        /// Password for accessing URL source. (Optional)
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.Password", Required = false)]
        public string Password { get; set; }

        /// <summary>
        /// Timeout for caching of URLs, if not given default value will be used [in minutes].
        /// No maximum value specified. Example: Value = '146' for 146 minutes.
        /// If Timeout = '0', caching will be disabled.
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.CacheExpirationTimeInMin", Required = false)]
        public int? CacheExpirationTimeInMin { get; set; }

        /// <summary>
        /// Is the storage folder for the uploads storage directory. (the parent of Chat storage folder)
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.StorageFolder", Required = false)]
        public string StorageFolder { get; set; } = @"%PROGRAMDATA%\DRATAVO\DorriRo\";

        /// <summary>
        /// Use the base directory for storage of attachments.
        /// </summary>
        public string UploadStorageDirectory => Path.Combine(StorageFolder, c_uploadFolderName);

        /// <summary>
        /// Use the base directory for storage of of attachments for download purpose.
        /// </summary>
        public string DownloadStorageDirectory => Path.Combine(StorageFolder, c_downloadFolderName);

        /// <summary>
        /// Use the base directory for storage of chat attachments.
        /// </summary>
        public string ChatStorageFolder => Path.Combine(UploadStorageDirectory, c_chatFolderName);
    }
}
