/*
 * Combines the profVPN records into one JSON array under "profVPN:vpn", taking the first element
 * of each record's payload.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Domain.Entities;

namespace Infrastructure.Database.OptionsProvider;

public sealed class VpnConfigProvider : BaseConfigProvider
{
    public VpnConfigProvider() : base("profVPN") { }

    private static readonly Lazy<VpnConfigProvider> LazyInst =
        new(() => new VpnConfigProvider());

    public static VpnConfigProvider Instance => LazyInst.Value;

    protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
    {
        // An empty list returns no key, unlike records with empty arrays, which give "[]". For
        // example, two records [a,b] and [] produce [a].
        if (entities.Count == 0) return new Dictionary<string, string>();

        var data = new Dictionary<string, string>();
        var vpn = new JsonArray();

        foreach (var payload in entities
                     .Select(profile => JsonSerializer.Deserialize<JsonElement[]>(profile.Payload) ?? [])
                     .Where(payload => payload.Length != 0))
        {
            vpn.Add(payload[0]);
        }

        data["profVPN:vpn"] = vpn.ToString();
        return data;
    }
}
