/*
 * Holds one privilege entry: organization GUID, name, and a nullable site GUID that stays null
 * when the key is absent.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

internal sealed class JuniperPrivilegeResponse
{
    [JsonPropertyName("org_id")]
    public Guid OrgId
    {
        get;
        init;
    }

    [JsonPropertyName("name")]
    public string Name
    {
        get;
        init;
    }

    [JsonPropertyName("site_id")]
    public Guid? SiteId
    {
        get;
        init;
    }
}
