using System.Runtime.Serialization;
using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Models;

/// <summary>
/// Per-user preferences serialized with camelCase data member names that must stay stable for
/// stored values. Each property maps to a configuration setting key that users may edit; the
/// dashboard setting uses a key outside the MellerexUserPreference prefix, so renaming the properties
/// does not change either name.
/// </summary>
[DataContract]
public class MellerexUserPreference
{
    /// <summary>
    /// This setting enables auto closing remote camera sessions when the RMC browser tab is closed.
    /// </summary>
    [DataMember(Name = "removeRcSessionOnBrowserClosure")]
    [ConfigurationSetting(
        "MellerexUserPreference.RemoveRcSessionOnBrowserClosure",
        UserAccessSetting = UserAccessTypes.Edit)]
    public bool RemoveRcSessionOnBrowserClosure { get; set; }

    /// <summary>
    /// This settings enables muting notifications of support request events.
    /// </summary>
    [DataMember(Name = "muteSupportRequestNotifications")]
    [ConfigurationSetting(
        "MellerexUserPreference.MuteSupportRequestNotifications",
        UserAccessSetting = UserAccessTypes.Edit)]
    public bool MuteSupportRequestNotifications { get; set; }

    /// <summary>
    /// This setting enables dynamic updates of the support request dashboard.
    /// </summary>
    [DataMember(Name = "supportRequestDynamicUpdate")]
    [ConfigurationSetting(
        "SupportRequestDashboard.DynamicUpdate",
        UserAccessSetting = UserAccessTypes.Edit)]
    public bool SupportRequestDynamicUpdate { get; set; }

}
