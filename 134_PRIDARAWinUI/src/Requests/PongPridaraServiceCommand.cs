/*
 * When this command is handled, it re-raises the loaded event of the page the UI currently shows.
 * It reads the page name from Navigator, maps it to that page's loaded event and publishes the
 * event through MediatR. A name not in the list publishes nothing.
 */
using PRIDARA.WinUI.Helpers;
using PRIDARA.WinUI.Pages.AnalysisProfile;
using PRIDARA.WinUI.Pages.Configuration;
using PRIDARA.WinUI.Pages.Diagnostics;
using PRIDARA.WinUI.Pages.Home;
using PRIDARA.WinUI.Pages.LiveView;
using PRIDARA.WinUI.Pages.Watchlist;
using PRIDARA.WinUI.Pages.XTSocket;
namespace PRIDARA.WinUI.Requests;

public record PongPridaraServiceCommand: IRequest;
internal sealed class PongPridaraServiceCommandHandler : IRequestHandler<PongPridaraServiceCommand>
{
    private readonly IPublisher _publisher;
    private readonly ILogger<PongPridaraServiceCommandHandler> _logger;

    public PongPridaraServiceCommandHandler(IPublisher publisher, ILogger<PongPridaraServiceCommandHandler> logger)
    {
        _publisher = publisher;
        _logger = logger;
    }

    public async Task Handle(PongPridaraServiceCommand request, CancellationToken token)
    {
        var currPage = Navigator.CurrentPage;
        _logger.LogDebug("UI is currently at {Page}", currPage);
        // Matching uses nameof, so a page is recognised only when Navigator.CurrentPage holds the
        // bare class name. For example, "HomePage" yields a HomePageLoadedEvent.
        INotification? e = currPage switch
        {
            nameof(AnalysisProfilePage) => new AnalysisProfileLoadedEvent(),
            nameof(ConfigPage) => new ConfigPageLoadedEvent(),
            nameof(DiagnosticsPage) => new DiagnosticsPageLoadedEvent(),
            nameof(HomePage) => new HomePageLoadedEvent(),
            nameof(LiveViewPage) => new LiveViewPageLoadedEvent(),
            nameof(WatchlistPage) => new WatchlistPageLoadedEvent(),
            nameof(XTSocketPage) => new XTSocketPageLoadedEvent(),
            _ => null
        };
        // Null means the page is unknown, so no notification goes out and the task completes
        // without error.
        if (e is not null)
        {
            await _publisher.Publish(e, token);
        }
    }
}
