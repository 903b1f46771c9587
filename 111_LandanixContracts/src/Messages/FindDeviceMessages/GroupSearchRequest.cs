/*
 * Group request carrying free search text and a filter.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    internal record GroupSearchRequest : DeviceGroupBaseRequest
    {
        [JsonPropertyName("search")]
        public string? SearchText { get; set; } = null;

        /// <summary>
        /// Defaults to an empty object, serialized as {}.
        /// </summary>
        [JsonPropertyName("filter")]
        public object? Filter { get; set; } = new object();
    }
}
