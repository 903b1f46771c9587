/*
 * Recursive expression tree: each node has a type, subtype, comparison type and operator, optional
 * left and right child expressions, and an untyped value, so nesting depth follows the incoming
 * JSON.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class Expression
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("subType")]
        public string SubType { get; set; }

        [JsonProperty("comparisonType")]
        public string ComparisonType { get; set; }

        [JsonProperty("operator")]
        public string Operator { get; set; }

        [JsonProperty("left")]
        public Expression Left { get; set; }

        [JsonProperty("right")]
        public Expression Right { get; set; }

        /// <summary>
        /// An object accepts any JSON token; Newtonsoft gives primitives as CLR values and objects
        /// or arrays as JToken instances.
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }
    }
}
