using Domain.Entities;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Infrastructure.Database.OptionsProvider
{
    /// <summary>
    /// Publishes the first element of each "profFD" record as one JSON array under
    /// "profFD:profiles".
    /// </summary>
    public sealed class FindProfileProvider : BaseConfigProvider
    {
        private static readonly Lazy<FindProfileProvider> LazyInst =
              new Lazy<FindProfileProvider>(() => new FindProfileProvider());

        public FindProfileProvider() : base("profFD") { }

        public static FindProfileProvider Instance => LazyInst.Value;

        protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
        {
            var map = new Dictionary<string, string>();

            var arr = new JsonArray();

            // !!! IMPORTANT. 'profiles:x'
            // Profile config provider could contain 1 or more profiles. 
            // It has been converting to array. Some times it was saved in array as one or more profiles.
            // FIX:
            // Hard coded 'profiles:0' getting serious issue while writing code to process more than one profile (array of profiles). 

            // Player: arr[{profile},...]
            // Json visualize: { "profiles": [{profile0},{profile1},...] }

            foreach (var profile in entities
                .Select(profile => JsonSerializer.Deserialize<JsonElement[]>(profile.Payload) ?? [])
                .Where(payload => payload.Length > 0))
            {
                // IMPORTANT: take the first JsonElement
                arr.Add(profile.First());
            }

            // Always written, even with no records, so an empty result is "[]" and the key never
            // disappears.
            map["profFD:profiles"] = arr.ToString();

            return map;
        }
    }
}
