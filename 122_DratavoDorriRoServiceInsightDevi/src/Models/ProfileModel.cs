/*
 * Carries a profile's settings for Newtonsoft.Json, with every scalar nullable so a missing JSON
 * field leaves its property null. ProfileUID has no JsonProperty and so uses its own name; filter
 * and both configs are object and hold whatever JSON token tree arrives.
 */
using CsvHelper.Configuration.Attributes;
using Newtonsoft.Json;
using Dratavo.DorriRo.Service.Contracts.Insight;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public class ProfileModel
    {
        [JsonProperty("profileId")]
        public int? ProfileId { get; set; }

        public Guid? ProfileUID { get; set; }

        [JsonProperty("profileTypeId")]
        public ProfileType? ProfileType { get; set; }

        /// <summary>
        /// StringLength only takes effect where DataAnnotations validation runs; Newtonsoft does
        /// not enforce it.
        /// </summary>
        [StringLength(64)]
        [JsonProperty("profileName")]
        public string ProfileName { get; set; }

        [JsonProperty("mcConnectionId")]
        public int? MCId { get; set; }

        [JsonProperty("isEnabled")]
        public bool? Enabled { get; set; }

        [JsonProperty("osId")]
        public int? OSId { get; set; }

        [JsonProperty("filter")]
        public object filter { get; set; }

        [JsonProperty("profileConfig")]
        public object ProfileConfig { get; set; }

        [JsonProperty("agentConfig")]
        public object AgentConfig { get; set; }

        [JsonProperty("rolePermissions")]
        public IEnumerable<UpdateResourceRolesEntity> RolePermissions { get; set; }
    }
}
