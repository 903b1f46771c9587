using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;

/// <summary> Raw response type for the dorriro/info API. </summary>
internal record DorriRoAppVersionResponse
{
    /// <summary> The version of the dorriRo app, the integration was installed for. May or may not be the latest version. </summary>
    [JsonProperty("app_version", Required = Required.Always)]
    public required string AppVersion { get; set; }

    /// <summary> The display name of the instance, generally a user-provided alias of the full instance name. "dev#####" </summary>
    [JsonProperty("instance_name", Required = Required.Default)]
    public string? InstanceName { get; set; }

    /// <summary> ServiceNow platform version. "Washington", "Xanadu", etc </summary>
    [JsonProperty("snc_platform_version", Required = Required.Default)]
    public string? PlatformVersion { get; set; }

    /// <summary> The latest version of the dorriRo app. </summary>
    [JsonProperty("dorriro_version_required", Required = Required.Default)]
    public string? SupportedXs { get; set; }
}
