namespace Dratavo.Mellerex.AccessControl.Implementation.Configurations;

using System.Threading.Tasks;
using Dratavo.Mellerex.AccessControl.Configurations;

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
