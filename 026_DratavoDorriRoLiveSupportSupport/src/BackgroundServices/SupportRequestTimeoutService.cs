/*
 * Periodically closes timed-out support requests, but only on a signaling server whose type is
 * Xds; other server types return from ExecuteAsync at once. Each cycle closes timed-out requests
 * in batches of up to 500 through the support request service, then waits five minutes before the
 * next cycle. A failed batch is logged and ends only that cycle, so the next cycle tries again.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Host.Common.BackgroundServices;

internal class SupportRequestTimeoutService : BackgroundService
{
    private const int DelayMinutes = 5;
    private const int MaxRequestsCountPerIteration = 500;

    private readonly ILogger<SupportRequestTimeoutService> _logger;
    private readonly ISignalingServerInfoProvider _signalingServerInfoProvider;
    private readonly ISupportRequestService _supportRequestService;

    public SupportRequestTimeoutService(ILogger<SupportRequestTimeoutService> logger,
        ISignalingServerInfoProvider signalingServerInfoProvider, ISupportRequestService supportRequestService)
    {
        _logger = logger;
        _signalingServerInfoProvider = signalingServerInfoProvider;
        _supportRequestService = supportRequestService;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (_signalingServerInfoProvider.ServerType == SignalingServerType.Xds)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await ProcessRequests(stoppingToken);
                // 300000 ms is five minutes. If the service is stopped during the wait, the delay
                // ends with an OperationCanceledException instead of running its full length.
                await Task.Delay(300000, stoppingToken);
            }
        }
    }

    private async Task ProcessRequests(CancellationToken stoppingToken)
    {
        int? maxRequestsToProcess = MaxRequestsCountPerIteration;
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                int closedRequestsCount =
                    await _supportRequestService.CloseTimedOutRequests(maxRequestsToProcess, stoppingToken);

                _logger.LogDebug("Closed {ClosedRequestsCount} support requests by timeout", closedRequestsCount);
                // A batch smaller than the limit means no more timed-out requests were waiting.
                // For example, 500 closed loops again, while 120 closed stops. With no limit, the
                // loop stops only once a call closes nothing.
                if (maxRequestsToProcess.HasValue && closedRequestsCount < maxRequestsToProcess.Value
                    || !maxRequestsToProcess.HasValue && closedRequestsCount == 0)
                {
                    break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to close support requests by timeout: got exception: {Ex}", ex);
                break;
            }
        }
    }
}
