/*
 * Binds three configuration entries, none group-scoped or encrypted to storage: two flags that
 * default to true and a map from option name to flag.
 */
using Dratavo.DorriRo.Framework.Configuration;
using System.Collections.Generic;
using System.ComponentModel;

namespace Dratavo.DorriRo.ExternalIncident.Model;

public record ExternalIncidentSyncSettings
{
    [ConfigurationSetting(
        "ExternalIncident.SyncActivitiesAndDevices",
        IsGroupSetting = false,
        UserAccessSetting = UserAccessTypes.None,
        EncryptToStorage = false)]
    [DefaultValue(true)]
    public required bool SyncActivitiesAndDevices { get; init; }

    [ConfigurationSetting(
        "ExternalIncident.SyncFiles",
        IsGroupSetting = false,
        UserAccessSetting = UserAccessTypes.None,
        EncryptToStorage = false)]
    [DefaultValue(true)]
    public required bool SyncFiles { get; init; }

    /// <summary>
    /// Unlike the two flags, this entry declares no DefaultValue, and being required means callers
    /// must supply a dictionary on construction.
    /// </summary>
    [ConfigurationSetting(
        "ExternalIncident.IndividualSyncOptions",
        IsGroupSetting = false,
        UserAccessSetting = UserAccessTypes.None,
        EncryptToStorage = false)]
    public required Dictionary<string, bool> IndividualSyncOptions { get; init; }
}
