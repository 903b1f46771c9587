/*
 * Provides the Linux last-opened service. Start and Stop only write a debug message, and this
 * class never raises LastOpenedEvent, so subscribers receive nothing. The logger falls back to
 * NullLogger when none is injected.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Iam.Interfaces;

namespace Dratavo.XTSocket.Linux.Iam;

internal class LastOpenedLinuxApi : ILastOpenedApi
{
    private readonly ILogger logger;

    public LastOpenedLinuxApi(ILogger<LastOpenedLinuxApi>? logger = null)
    {
        this.logger = logger ?? NullLogger<LastOpenedLinuxApi>.Instance;
    }

    public event EventHandler<string>? LastOpenedEvent;

    public void Start()
    {
        logger.LogDebug("Last opened is not implemented for Linux.");
    }

    public void Stop()
    {
        logger.LogDebug("Last opened is not implemented for Linux.");
    }
}
