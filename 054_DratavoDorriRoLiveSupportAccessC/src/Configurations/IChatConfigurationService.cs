/*
 * Contract for reading and updating a ChatConfiguration, with an asynchronous update and a
 * synchronous one named as local.
 */
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations
{
    public interface IChatConfigurationService
    {
        Task<ChatConfiguration> GetConfiguration();
        Task UpdateConfiguration(ChatConfiguration configuration);
        void UpdateLocalConfiguration(ChatConfiguration configuration);
    }
}
