/*
 * Describes a device group message as JSON: a DeviceGroup carries GroupItem entries, each naming
 * an item with its reference, parent and path, plus integer access and child-count fields.
 */
namespace Application.Features.FMD.FindMessages
{
    using System.Text.Json.Serialization;

    public record DeviceGroup : FindMessage
    {
        /// <summary>
        /// Starts as an empty list, so a payload without grpItems yields no items rather than null.
        /// </summary>
        [JsonPropertyName("grpItems")]
        public List<GroupItem> GroupItems { get; set; } = new List<GroupItem>();
    }
    public record GroupItem
    {
        [JsonPropertyName("referenceId")]
        public string ReferenceId { get; set; } = string.Empty;

        [JsonPropertyName("parentId")]
        public string ParentId { get; set; } = string.Empty;

        [JsonPropertyName("path")]
        public string ItemPath { get; set; } = string.Empty;

        [JsonPropertyName("name")]
        public string ItemName { get; set; } = string.Empty;

        [JsonPropertyName("hasGroupAccess")]
        public int HasGroupAccess { get; set; }

        [JsonPropertyName("chCnt")]
        public int ChildrenCount { get; set; }
    }
}
