/*
 * Extra support request data kept as a JSON string, with methods to write and read it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    public class SupportRequestExtras
    {
        public int? OsId { get; set; }

        /// <summary>
        /// Shared by both methods: camelCase names, case-insensitive reading and null members
        /// omitted, so OsId 5 gives {"osId":5} and a null OsId gives {}.
        /// </summary>
        private static readonly JsonSerializerOptions options =
            new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
            };

        public string Serialize()
        {
            return JsonSerializer.Serialize(this, options);
        }

        public static SupportRequestExtras Deserialize(string json)
        {
            // Null or empty input returns null instead of throwing; malformed JSON still throws.
            if (!string.IsNullOrEmpty(json))
            {
                return JsonSerializer.Deserialize<SupportRequestExtras>(json, options);
            }
            return null;
        }
    }
}
