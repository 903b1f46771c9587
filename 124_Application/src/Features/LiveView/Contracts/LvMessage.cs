/*
 * Base record for live-view JSON messages, with short wire names for its properties set through
 * System.Text.Json attributes.
 */
using System.Text.Json.Serialization;
using Application.Features.LiveView.Contracts.Primitives;


namespace Application.Features.LiveView.Contracts {
    public abstract record LvMessage {
        public const string STATE_PAUSED = "paused";

        [JsonPropertyName("typ")]
        public string Type {get;set;} = default!;
        
        [JsonPropertyName("mode")]
        public string Mode {get;set;} = default!;

        [JsonPropertyName("status")]
        public string Status {get;set;} = default!;

        /// <summary>
        /// The wire carries the session id as a plain int; JsonInclude lets this private property
        /// map it to and from the ignored SessionId wrapper.
        /// </summary>
        [JsonPropertyName("sId")]
        [JsonInclude]
        int SId {
            get => SessionId.Value;
            set => SessionId = new SessionId(value);
        }

        
        [JsonIgnore]
        public SessionId SessionId {get;set;} = default!;

        [JsonPropertyName("state")]
        public string State {get;set;} = default!;
    }
}
