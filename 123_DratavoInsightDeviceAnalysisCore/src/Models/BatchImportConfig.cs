using Dratavo.HelpDesk.Framework.Configuration;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dratavo.Insight.DeviceAnalysis.Core.Models
{
    /// <summary>
    /// Configuration model for Batch Import utility.
    /// </summary>
    [DataContract]
    public class BatchImportConfig
    {
        /// <summary>
        /// Gets or sets the timeout in seconds to use when committing sql bulk-copy operations.
        /// </summary>
        [ConfigurationSetting("DeviceAnalysis.BatchImport.BulkCopyTimeoutSeconds")]
        [DefaultValue(300)]
        [DataMember(Name = "bulkCopyTimeoutSeconds")]
        public int BulkCopyTimeoutSeconds { get; set; }

        /// <summary>
        /// Gets or sets the number of records to commit per batch when bulk-copying data.
        /// </summary>
        [ConfigurationSetting("DeviceAnalysis.BatchImport.BulkCopyBatchSize")]
        [DefaultValue(1000)]
        [DataMember(Name = "bulkCopyBatchSize")]
        public int BulkCopyBatchSize { get; set; }

        /// <summary>
        /// Gets or sets the timeout in seconds to use when executing stored procedures responsible for
        /// processing the raw data in XDA work tables.
        /// </summary>
        [ConfigurationSetting("DeviceAnalysis.BatchImport.DataProcessingTimeoutSeconds")]
        [DefaultValue(6*60*60)]
        [DataMember(Name = "dataProcessingTimeoutSeconds")]
        public int DataProcessingTimeoutSeconds { get; set; }
    }
}
