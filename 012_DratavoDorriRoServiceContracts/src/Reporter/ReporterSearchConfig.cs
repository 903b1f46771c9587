using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.Reporter
{
    /// <summary>
    /// Config for reporter search
    /// </summary>
    [DataContract]
    public class ReporterSearchConfig
    {
        /// <summary>
        /// The maximum number of results to be returned when search for reporting access.
        /// </summary>
        [DataMember(Name = "ReporterSearchResultsMax")]
        [ConfigurationSetting("ReporterSearchResultsMax")]
        public string? ReporterSearchResultsMax { get; set; }
    }
}
