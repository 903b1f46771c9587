/*
 * Envelope for every message. The id, type name and kind are marked Required, the source and
 * destination end points route it, and the optional status is an integer. The body is kept as an
 * unparsed JsonElement, so it can be read into a specific body type separately.
 */
using Dratavo.ValraNix.Framework.Core;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages
{
    public class UnifiedMessageHeader
    {
        [Required]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [Required]
        [JsonPropertyName("typ")]
        public string MessageName { get; set; }

        [Required]
        [JsonPropertyName("knd")]
        public MessageType MessageType { get; set; }

        [JsonPropertyName("src")]
        public MessageEndPoint Src { get; set; }

        [JsonPropertyName("dst")]
        public MessageEndPoint Dst { get; set; }

        [JsonPropertyName("status")]
        public int? Status { get; set; }

        [JsonPropertyName("body")]
        public JsonElement? Body { get; set; }
    }
}
