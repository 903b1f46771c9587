/*
 * Group request adding a parent list and a filter, each preset to an empty value.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    internal record DeviceGroupRequest : DeviceGroupBaseRequest
    {
        [JsonPropertyName("parentLst")]
        public string[]? ParentList { get; set; } = new string[0];

        /// <summary>
        /// A plain object serializes as {}.
        /// </summary>
        [JsonPropertyName("filter")]
        public object? Filter { get; set; } = new object();
    }
}
