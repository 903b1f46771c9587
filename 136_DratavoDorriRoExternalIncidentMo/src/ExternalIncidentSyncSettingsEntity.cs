/*
 * Declares three settings, each bound to a ConfigurationSetting key with the same options: user
 * access None, not a group setting, stored unencrypted. DefaultValue(true) on the two flags only
 * describes a default and assigns nothing itself.
 */
using Dratavo.DorriRo.Framework.Configuration;
using System.ComponentModel;

namespace Dratavo.DorriRo.ExternalIncident.Model;

public record ExternalIncidentSyncSettingsEntity
{
    [ConfigurationSetting(
        "ExternalIncident.SyncActivitiesAndDevices",
        UserAccessSetting = UserAccessTypes.None,
        IsGroupSetting = false,
        EncryptToStorage = false)]
    [DefaultValue(true)]
    public bool SyncActivitiesAndDevices { get; init; }

    [ConfigurationSetting(
        "ExternalIncident.SyncFiles",
        UserAccessSetting = UserAccessTypes.None,
        IsGroupSetting = false,
        EncryptToStorage = false)]
    [DefaultValue(true)]
    public bool SyncFiles { get; init; }

    /// <summary>
    /// A free-form string with no declared default, unlike the two flags above.
    /// </summary>
    [ConfigurationSetting(
        "ExternalIncident.IndividualSyncOptions",
        UserAccessSetting = UserAccessTypes.None,
        IsGroupSetting = false,
        EncryptToStorage = false)]
    public string IndividualSyncOptions { get; init; }
}
