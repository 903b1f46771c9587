using Domain.Entities;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Infrastructure.Database.OptionsProvider
{
    /// <summary>
    /// Publishes the first element of each "profOI" record as one JSON array under
    /// "profOI:profiles".
    /// </summary>
    public sealed class ProfileConfigProvider : BaseConfigProvider
    {
        private static readonly Lazy<ProfileConfigProvider> LazyInst =
               new Lazy<ProfileConfigProvider>(() => new ProfileConfigProvider());

        public ProfileConfigProvider() : base("profOI") { }

        public static ProfileConfigProvider Instance => LazyInst.Value;

        protected override IDictionary<string, string> GetData(List<ConfigEntity> entities)
        {
            // Unlike FindProfileProvider, no records means no key at all, rather than an empty
            // array.
            if (entities.Count == 0)
                return new Dictionary<string, string>();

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
                // Only element 0 of each record's payload is kept; the record order sets the array
                // order.
                arr.Add(profile[0]);
            }

            map["profOI:profiles"] = arr.ToString();

            return map;
        }
    }
}
