/*
 * JSON request adding a parent list and a filter to the shared group request fields.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    internal record DeviceGroupAscendantRequest : DeviceGroupBaseRequest
    {
        /// <summary>
        /// Stays null unless assigned.
        /// </summary>
        [JsonPropertyName("parentLst")]
        public string[]? ParentList { get; set; }

        [JsonPropertyName("filter")]
        public object? Filter { get; set; } = new object();
    }
}
