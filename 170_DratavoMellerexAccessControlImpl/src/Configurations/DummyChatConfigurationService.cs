/*
 * Stands in for the configuration service with both features always off. Updates are accepted and
 * ignored, so GetConfiguration returns false flags every time, whatever was passed in before.
 */
namespace Dratavo.DorriRo.LiveSupport.AccessControl.Implementation.Configurations;

using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;

public class DummyChatConfigurationService : IChatConfigurationService
{
    public Task<ChatConfiguration> GetConfiguration()
    {
        return Task.FromResult(new ChatConfiguration() { IsAdhocEnabled = false, IsSupportRequestEnabled = false });
    }

    public Task UpdateConfiguration(ChatConfiguration configuration)
    {
        return Task.CompletedTask;
    }

    public void UpdateLocalConfiguration(ChatConfiguration configuration)
    {
    }
}
