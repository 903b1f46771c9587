using System.Linq;
using System.Threading;

namespace Application;

public sealed class GlobalLocks
{
    /// <summary>
    /// Should be used when a new <see cref=" Monitors.CustomMonitors.FrameBasedMonitor"/> Should be started
    /// </summary>
    public SemaphoreSlim LiveView => _lvSemaphore;

    /// <summary>
    /// Should be used when a new standalone snapshot has to be triggered from other components   
    /// </summary
    /// >
    public SemaphoreSlim Cook => _cookSemaphore;
    public SemaphoreSlim FindDevice => _fdSemaphore;

    private readonly SemaphoreSlim _lvSemaphore = new(1, 1);
    private readonly SemaphoreSlim _cookSemaphore = new(1, 1);
    private readonly SemaphoreSlim _fdSemaphore = new(1, 1);
}
