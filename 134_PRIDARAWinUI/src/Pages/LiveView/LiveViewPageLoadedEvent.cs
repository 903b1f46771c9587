/*
 * Declares an empty MediatR notification type that carries no data, so handlers match on the type
 * alone.
 */
using MediatR;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Pages.LiveView
{
    internal record LiveViewPageLoadedEvent : INotification;
}
