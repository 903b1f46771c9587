/*
 * Holds batch-import tuning values, each bound to a named configuration setting and declared with
 * a default: a bulk-copy timeout of 300 seconds, a bulk-copy batch size of 1000 rows and a
 * data-processing timeout of 21600 seconds (six hours). The DataMember names give the camel-case
 * form used in serialization.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Models
{
    [DataContract]
    public class BatchImportConfig
    {
        [ConfigurationSetting("DeviceAnalysis.BatchImport.BulkCopyTimeoutSeconds")]
        [DefaultValue(300)]
        [DataMember(Name = "bulkCopyTimeoutSeconds")]
        public int BulkCopyTimeoutSeconds { get; set; }

        [ConfigurationSetting("DeviceAnalysis.BatchImport.BulkCopyBatchSize")]
        [DefaultValue(1000)]
        [DataMember(Name = "bulkCopyBatchSize")]
        public int BulkCopyBatchSize { get; set; }

        [ConfigurationSetting("DeviceAnalysis.BatchImport.DataProcessingTimeoutSeconds")]
        [DefaultValue(21600)]
        [DataMember(Name = "dataProcessingTimeoutSeconds")]
        public int DataProcessingTimeoutSeconds { get; set; }
    }
}
