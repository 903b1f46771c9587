/*
 * Code-behind for a diagnostics page that pulls its view model, logger and MediatR publisher from
 * the app's service container, turns the view-database button back on at each visit, and publishes
 * a page-loaded event when its Loaded handler runs.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using PRIDARA.WinUI.Events.Diagnostics;

namespace PRIDARA.WinUI.Pages.Diagnostics;
public sealed partial class DiagnosticsPage : Page
{
    private readonly DiagnosticsPageViewModel _vm;
    private readonly ILogger<DiagnosticsPage> _logger;
    private readonly IPublisher _publisher;

    public DiagnosticsPage()
    {
        InitializeComponent();
        // Required caching keeps one page instance across navigations, so the constructor runs
        // once and per-visit setup belongs in OnNavigatedTo.
        this.NavigationCacheMode = Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Required;

        // GetRequiredService throws if the type is not registered, so construction fails rather
        // than leaving null fields.
        _vm = App.Services.GetRequiredService<DiagnosticsPageViewModel>();
        _logger = App.Services.GetRequiredService<ILogger<DiagnosticsPage>>();
        _publisher = App.Services.GetRequiredService<IPublisher>();

    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        btn_viewdb.IsEnabled = true;
    }
    private async void DiagnosticsPage_Loaded(object sender, RoutedEventArgs e)
    {
        _logger.LogDebug("Page loaded");
        // Awaiting Publish hands the event to any MediatR notification handlers registered for
        // DiagnosticsPageLoadedEvent.
        await _publisher.Publish(new DiagnosticsPageLoadedEvent());
    }
}
