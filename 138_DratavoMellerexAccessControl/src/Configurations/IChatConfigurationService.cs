/*
 * Contract for reading and saving a chat configuration, asynchronously or through a synchronous
 * local update.
 */
using System.Threading.Tasks;

namespace Dratavo.Mellerex.AccessControl.Configurations
{
    public interface IChatConfigurationService
    {
        Task<ChatConfiguration> GetConfiguration();

        Task UpdateConfiguration(ChatConfiguration configuration);

        /// <summary>
        /// Synchronous and returns nothing, unlike the awaited UpdateConfiguration.
        /// </summary>
        void UpdateLocalConfiguration(ChatConfiguration configuration);
    }
}
