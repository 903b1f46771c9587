/*
 * Points BaseConfigProvider at the "DefaultConnection" connection string, then registers the
 * database-backed configuration sources on the app's configuration manager.
 */
using Microsoft.Extensions.Configuration;

namespace Infrastructure.Database.OptionsProvider
{
    public static class ConfigurationManagerExtensions
    {
        public static void AddEntityConfiguration(this ConfigurationManager manager)
        {
            IConfigurationBuilder builder = manager;
            // This must come before the sources are added. ConfigurationManager loads each source
            // as soon as it is added, and BaseConfigProvider reads this static value at load time
            // to find the database.
            BaseConfigProvider.ConnectionString = manager.GetConnectionString("DefaultConnection");

            // Sources are added in this order. For a key that more than one source supplies, the
            // source added later wins.
            builder.Add(new MellerexConfigSource());
            builder.Add(new MellerexQueueConfigSource());
            builder.Add(new WatchListConfigSource());
            builder.Add(new ProfileConfigSource());
            builder.Add(new CookConfigSource());
            builder.Add(new SysBiListConfigSource());
            builder.Add(new LandanixConfigSource());
            builder.Add(new VpnConfigSource());
            builder.Add(new SystemLiveViewConfigSource());
            builder.Add(new UserLiveViewConfigSource());
            builder.Add(new SharedTopicConfigSource());
            builder.Add(new FindConfigSource());
            builder.Add(new FindProfileSource());
            builder.Add(new SmartBatteryConfigSource());
            builder.Add(new AgentLoginConfigSource());
        }
    }
}
