/*
 * Data records for a watchlist configuration, serialized with short JSON keys, plus the topic
 * entries it lists, its email settings, and a subtype that adds a date range. The subtype can be
 * built from a base configuration by copying each of its thirteen properties, so a base
 * configuration can be given a schedule window and passed on as a schedule.
 */
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public record WatchlistConfigModel
    {
        [JsonProperty("wId")]
        public int? WatchlistId { get; set; }
        /// <summary>
        /// Has no JsonProperty attribute, so Newtonsoft reads and writes it under the key
        /// "WatchlistUID".
        /// </summary>
        public Guid? WatchlistUID { get; set; }
        [JsonProperty("wName")]
        public string? WatchlistName { get; set; }
        [JsonProperty("MCId")]
        public int MCId { get; set; }
        [JsonProperty("osId")]
        public int? OSId { get; set; }
        [JsonProperty("gLst")]
        public string? GroupList { get; set; }
        [JsonProperty("comp")]
        public object? Comp { get; set; }
        [JsonProperty("wVer")]
        public int? WatchlistVersion { get; set; }
        [JsonProperty("tLst")]
        public WatchlistTopics[] TopicList { get; set; }
        [JsonProperty("rolePermissions")]
        public IEnumerable<UpdateResourceRolesEntity>? RolePermissions { get; set; }
        [JsonProperty("emailCfg")]
        public WatchlistEmailConfig? EmailConfig { get; set; }
        [JsonProperty("emailConfigString")]
        public string? EmailConfigString { get; set; }
        [JsonProperty("lastRequestAt")]
        public DateTime? LastRequestAt { get; set; }
    }

    public record WatchlistTopics
    {
        [JsonProperty("tId")]
        public int TopicId { get; set; }
        [JsonProperty("disp")]
        public bool IsDashboard { get; set; }
        [JsonProperty("param1")]
        public int? Parameter1 { get; set; }
        [JsonProperty("param2")]
        public int? Parameter2 { get; set; }
        [JsonProperty("param3")]
        public int? Parameter3 { get; set; }
        [JsonProperty("cfg")]
        public object? Config { get; set; }
        [JsonProperty("isMail")]
        public bool IsEmail { get; set; }
    }

    /// <summary>
    /// Each property carries both a Newtonsoft and a System.Text.Json attribute, so the same key
    /// names apply under either serializer. The attribute order makes no difference.
    /// </summary>
    public record WatchlistEmailConfig
    {
        [JsonProperty("emailFreq")]
        [JsonPropertyName("emailFreq")]
        public int? EmailFrequency { get; set; }
        [JsonProperty("outboundMailConfigId")]
        [JsonPropertyName("outboundMailConfigId")]
        public int? OutboundEmailConfigId { get; set; }
        [JsonProperty("addrList")]
        [JsonPropertyName("addrList")]
        public ICollection<string>? EmailAddressList { get; set; }
        [JsonProperty("language")]
        [JsonPropertyName("language")]
        public string? Language { get; set; }
        [JsonProperty("dateStyle")]
        [JsonPropertyName("dateStyle")]
        public string? DateStyle { get; set; }
        [JsonProperty("timeZone")]
        [JsonPropertyName("timeZone")]
        public string? TimeZone { get; set; }
        [JsonPropertyName("emailEnabled")]
        [JsonProperty("emailEnabled")]
        public bool EmailEnabled { get; set; }
        [JsonProperty("profileName")]
        [JsonPropertyName("profileName")]
        public string? ProfileName { get; set; }
    }

    /// <summary>
    /// Record equality includes the runtime type, so a schedule never equals a base model even when
    /// all shared values match.
    /// </summary>
    public record WatchlistEmailConfigSchedule : WatchlistConfigModel
    {
        /// <summary>
        /// Declaring the copy constructor removes the implicit parameterless one, so this keeps
        /// plain construction and object initializers working.
        /// </summary>
        public WatchlistEmailConfigSchedule()
        {

        }

        /// <summary>
        /// Copies by assignment, so TopicList, RolePermissions and EmailConfig are shared with the
        /// source, not cloned. Comp and EmailConfigString are copied as well.
        /// </summary>
        public WatchlistEmailConfigSchedule(WatchlistConfigModel config)
        {
            EmailConfig = config.EmailConfig;
            OSId = config.OSId;
            WatchlistVersion = config.WatchlistVersion;
            WatchlistId = config.WatchlistId;
            WatchlistUID = config.WatchlistUID;
            TopicList = config.TopicList;
            GroupList = config.GroupList;
            LastRequestAt = config.LastRequestAt;
            WatchlistName = config.WatchlistName;
            MCId = config.MCId;
            RolePermissions = config.RolePermissions;
            Comp = config.Comp;
            EmailConfigString = config.EmailConfigString;
        }
        /// <summary>
        /// The copy constructor leaves this and EndDate unset, so both hold DateTime.MinValue until
        /// assigned.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
