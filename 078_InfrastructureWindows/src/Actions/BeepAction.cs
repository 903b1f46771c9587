using Application.Features.FMD.AbstractionLayer.Abstractions;

namespace Infrastructure.Windows.Actions;

/// <summary>
/// Beeps through the PC speaker (Kernel32 Beep) once a second until stopped.
/// </summary>
internal class BeepAction : IAction
{
    private CancellationTokenSource? _cts;

    public void Execute(bool Enable)
    {
        _cts?.Cancel();
        _cts = null;
        if (!Enable) return;

        var cts = _cts = new CancellationTokenSource();
        _ = Task.Run(async () =>
        {
            while (!cts.IsCancellationRequested)
            {
                Console.Beep(2000, 500);
                await Task.Delay(500);
            }
        });
    }
}
