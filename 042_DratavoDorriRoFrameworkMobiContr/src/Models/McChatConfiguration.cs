/*
 * Chat settings model bound from configuration keys and serialized under the same names for data
 * contract, Newtonsoft and System.Text.Json. IsInstalled is computed from a flag fixed at
 * construction rather than stored.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract(Name = "chat")]
    public class McChatConfiguration
    {
        /// <summary>
        /// Set once by the constructor; it decides whether IsInstalled reports true or null.
        /// </summary>
        private readonly bool _includeInstallation;

        public McChatConfiguration(bool includeInstallation = true)
        {
            _includeInstallation = includeInstallation;
        }

        [DataMember(Name = "IsEnabled")]
        [ConfigurationSetting("Mellerex.IsEnabled")]
        [JsonProperty("IsEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Has no setter. With includeInstallation true, the default, it yields true; otherwise it
        /// yields null, which both JSON serializers leave out of their output through their
        /// null-ignore settings. The error flag on Obsolete makes any use of it in compiled code a
        /// build error.
        /// </summary>
        [Obsolete("IsInstalled should be removed when minimum MC version is 2025.1.0", true)]
        [DataMember(Name = "IsInstalled")]
        [ConfigurationSetting("Mellerex.IsInstalled")]
        [JsonProperty("IsInstalled", NullValueHandling = NullValueHandling.Ignore)]
        [System.Text.Json.Serialization.JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public bool? IsInstalled => _includeInstallation ? true : null;

        [DataMember(Name = "SupportChannel")]
        [ConfigurationSetting("Mellerex.SupportChannel")]
        [JsonProperty("SupportChannel")]
        public McChatSupportChannel SupportChannel { get; set; }
    }
}
