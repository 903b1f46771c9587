/*
 * A MediatR notification with no data, marking that the home page has loaded.
 */
using MediatR;

namespace PRIDARA.WinUI.Pages.Home;

internal record HomePageLoadedEvent : INotification;
