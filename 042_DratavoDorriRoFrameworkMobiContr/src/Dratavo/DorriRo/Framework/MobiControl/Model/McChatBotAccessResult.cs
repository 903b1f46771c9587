/*
 * JSON result holding one flag, read from the "IsAllowed" field.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Framework.MobiControl.Model {
	public class McChatBotAccessResult {
		[JsonProperty("IsAllowed")]
		public bool IsAllowed { get; set; }
	}
}
