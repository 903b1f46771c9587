/*
 * MediatR notification carrying an application lifecycle state to its handlers.
 */
using MediatR;

namespace PRIDARA.WinUI.Events
{
    internal record ApplicationActivatedEvent(ApplicationState State) : INotification;
}
