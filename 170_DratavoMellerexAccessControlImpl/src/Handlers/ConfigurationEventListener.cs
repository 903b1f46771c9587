/*
 * Handles ChatConfigurationChangedEvent notifications through MediatR. It copies the two flags
 * into a new ChatConfiguration and writes it to the local cache with UpdateLocalConfiguration.
 */
namespace Dratavo.DorriRo.LiveSupport.AccessControl.Implementation.Handlers;

using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.Configurations;
using global::MediatR;
using Share.PubSub.Contract.Events;

public class ConfigurationEventListener : INotificationHandler<ChatConfigurationChangedEvent>
{
    private readonly IChatConfigurationService configurationService;

    public ConfigurationEventListener(IChatConfigurationService configurationService)
    {
        this.configurationService = configurationService;
    }

    public Task Handle(ChatConfigurationChangedEvent notification, CancellationToken cancellationToken)
    {
        // A null notification changes nothing, and the handler still returns a completed task.
        if (notification != null)
        {
            this.configurationService.UpdateLocalConfiguration(
                new ChatConfiguration
                {
                    IsAdhocEnabled = notification.IsAdhocEnabled,
                    IsSupportRequestEnabled = notification.IsSupportRequestEnabled,
                });
        }

        return Task.CompletedTask;
    }
}
