/*
 * Snooze request for a device on a watchlist, with optional expiry and creation times, an optional
 * numeric reason code and free-text additional information.
 */
using Newtonsoft.Json;
using System;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class WatchlistSnoozePostDto
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// An int here, whereas the departed-watchlist body holds the watchlist id as a string.
        /// </summary>
        [JsonProperty("watchlistId")]
        public int WatchlistId { get; set; }

        [JsonProperty("expiresAt")]
        public DateTime? ExpiresAt { get; set; }

        [JsonProperty("createdAt")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("reasonForSnoozing")]
        public int? ReasonForSnoozing { get; set; }

        [JsonProperty("additionalInfo")]
        public string AdditionalInfo { get; set; }
    }
}
