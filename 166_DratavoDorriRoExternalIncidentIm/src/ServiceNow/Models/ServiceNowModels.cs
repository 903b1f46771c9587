using Newtonsoft.Json;
using System.Text.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models
{
    /// <summary>
    /// The object representing a result of a ServiceNow table retrieval.
    /// </summary>
    /// <typeparam name="T">the parent type that all records to retrieve need to inherit from and adhere to</typeparam>
    internal class ServiceNowResultArray<T>
        where T : ServiceNowTableRecord
    {
        /// <summary>
        /// The list of retrieved results.
        /// </summary>
        [JsonProperty("result", Required = Required.Always)]
        public required T[] Result { get; set; }
    }

    /// <summary>
    /// The object representing a single result of a ServiceNow table retrieval.
    /// </summary>
    /// <typeparam name="T">the type of the retrieved object</typeparam>
    internal class ServiceNowResult<T>
    {
        /// <summary>
        /// The single retrieved result.
        /// </summary>
        [JsonProperty("result", Required = Required.Always)]
        public required T Result { get; set; }
    }

    /// <summary>
    /// The base class for records of ServiceNow tables relevant to the integration.
    /// </summary>
    internal record ServiceNowTableRecord
    {
        /// <summary>
        /// The uuid of a ServiceNow Record
        /// </summary>
        [JsonProperty("sys_id", NullValueHandling = NullValueHandling.Ignore)]
        public string? SysId { get; init; }
    }

    /// <summary>
    /// A child class of <see cref="ServiceNowTableRecord"/> that has a correlation id, which then is able to be correlated to our business logic.
    /// </summary>
    internal record ServiceNowCorrelatableRecord : ServiceNowTableRecord
    {
        /// <summary>
        /// This is the id of the Activity that was responsible for the creation and thus maps back to our Activity.
        /// </summary>
        [JsonProperty("correlation_id")]
        public string? CorrelationId { get; init; }
    }
}
