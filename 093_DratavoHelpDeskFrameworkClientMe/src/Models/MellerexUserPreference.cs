/*
 * Holds three per-user on/off preferences. Each one is serialized under a camel-case data-contract
 * name and bound to a configuration key marked as a user setting.
 */
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Models;

[DataContract]
public class MellerexUserPreference
{
    [DataMember(Name = "removeRcSessionOnBrowserClosure")]
    [ConfigurationSetting("MellerexUserPreference.RemoveRcSessionOnBrowserClosure", IsUserSetting = true)]
    public bool RemoveRcSessionOnBrowserClosure { get; set; }

    [DataMember(Name = "muteSupportRequestNotifications")]
    [ConfigurationSetting("MellerexUserPreference.MuteSupportRequestNotifications", IsUserSetting = true)]
    public bool MuteSupportRequestNotifications { get; set; }

    /// <summary>
    /// Unlike the other two, this preference maps to a SupportRequestDashboard configuration key,
    /// not a MellerexUserPreference one.
    /// </summary>
    [DataMember(Name = "supportRequestDynamicUpdate")]
    [ConfigurationSetting("SupportRequestDashboard.DynamicUpdate", IsUserSetting = true)]
    public bool SupportRequestDynamicUpdate { get; set; }
}
