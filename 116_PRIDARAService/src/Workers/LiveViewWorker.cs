using System.Threading;
using System.Threading.Tasks;
using Application.Features.LiveView;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace PRIDARA.Service.Workers;

sealed class LiveViewWorker(LiveViewService liveView) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            // Start is called once; the infinite delay then holds the loop until cancellation,
            // which ends it by throwing.
            await liveView.Start(token);

            await Task.Delay(-1, token);
        }
    }

    /// <summary>
    /// The base stop cancels ExecuteAsync first, then the live view is stopped.
    /// </summary>
    public override async Task StopAsync(CancellationToken token)
    {
        await base.StopAsync(token);

        await liveView.Stop(token);
    }
}
