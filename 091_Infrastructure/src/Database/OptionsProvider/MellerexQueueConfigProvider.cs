using System.Text.Json;
using System.Text.Json.Nodes;
using Domain.Entities;

namespace Infrastructure.Database.OptionsProvider;

public sealed class MellerexQueueConfigProvider : BaseConfigProvider
{
    public MellerexQueueConfigProvider() : base("profSQ") { }

    private static readonly Lazy<MellerexQueueConfigProvider> LazyInst =
        new(() => new MellerexQueueConfigProvider());

    public static MellerexQueueConfigProvider Instance => LazyInst.Value;

    /// <summary>
    /// Builds one JSON array holding the first element of each record. With no records at all, the
    /// "profSQ:mellerexQueue" key is not written, so it differs from "[]".
    /// </summary>
    protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
    {
        if (entities.Count == 0) return new Dictionary<string, string>();

        var data = new Dictionary<string, string>();
        var mellerexQueue = new JsonArray();

        // Records whose payload is empty are skipped and contribute nothing to the queue.
        foreach (var payload in entities
                     .Select(profile => JsonSerializer.Deserialize<JsonElement[]>(profile.Payload) ?? [])
                     .Where(payload => payload.Length != 0))
        {
            mellerexQueue.Add(payload[0]);
        }

        data["profSQ:mellerexQueue"] = mellerexQueue.ToString();
        return data;
    }
}
