/*
 * Holds the caller's own account: a name and its privileges. Privileges defaults to an empty
 * array, so a payload without that key yields no entries.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

internal sealed class JuniperSelfResponse
{
    [JsonPropertyName("name")]
    public string Name
    {
        get;
        init;
    }

    [JsonPropertyName("privileges")]
    public JuniperPrivilegeResponse[] Privileges
    {
        get;
        init;
    } = Array.Empty<JuniperPrivilegeResponse>();
}
