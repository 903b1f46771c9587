/*
 * Schedules live view once at start and again whenever LiveViewConfig changes, then listens to
 * event monitors until stopped. Start awaits the listen loop, so it returns only when Stop cancels
 * the linked source or the caller's token is cancelled.
 */
using Application.Core.Options.ServerConfigs;
using Application.Features.LiveView.Commands;
using MediatR;
using Microsoft.Extensions.Options;

namespace Application.Features.LiveView;

public sealed class LiveViewService(
    LiveViewEventCollectionService                    events,
    ISender                                           sender,
    IOptionsMonitor<LiveViewConfig>                   options)
{
    private CancellationTokenSource _cts = null!;
    private IDisposable? _changeSubscription;

    public async Task Start(CancellationToken token)
    {
        // Disposing any earlier subscription first stops repeated Start calls from stacking change
        // handlers.
        _changeSubscription?.Dispose();
        // The handler captures Start's token, so schedule commands sent on later option changes
        // use that token.
        _changeSubscription = options.OnChange(async _ => await sender.Send(new ScheduleLiveViewCommand(), token));

        await sender.Send(new ScheduleLiveViewCommand(), token);

        // A linked source lets Stop end the listen loop on its own, and the caller's token still
        // cancels it as well.
        _cts = CancellationTokenSource.CreateLinkedTokenSource(token);
        await events.Listen(_cts.Token);
    }

    public async Task Stop(CancellationToken token)
    {
        _changeSubscription?.Dispose();
        _changeSubscription = null;

        // _cts stays null until Start reaches the linked source creation. Stop called before that
        // point only drops the option subscription.
        if (_cts is not null)
        {
            await _cts.CancelAsync();
            _cts.Dispose();
        }
    }
}
