using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Application.Abstractions;
using Application.Common;
using Domain.ValueObjects;

namespace Infrastructure.Windows.Api;

/// <summary>
/// Polls the foreground window (user32) every second while Listen runs and raises an event each
/// time another window comes to the front.
/// </summary>
internal sealed class WindowsForegroundEventApi : IEventApi<ForegroundAppInfo>
{
    private const int DELAY_MS = 1_000;

    private IntPtr _lastWindow;

    public event EventHandler<EventDataArgs<ForegroundAppInfo>>? EmitEvent;

    public Task Subscribe(CancellationToken token) => Task.CompletedTask;

    public async Task Listen(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            var window = GetForegroundWindow();
            if (window != IntPtr.Zero && window != _lastWindow)
            {
                _lastWindow = window;
                EmitEvent?.Invoke(this, new EventDataArgs<ForegroundAppInfo>(GetInfo(window)));
            }

            await Task.Delay(DELAY_MS, token);
        }
    }

    public Task UnSubscribe(CancellationToken token)
    {
        _lastWindow = IntPtr.Zero;
        return Task.CompletedTask;
    }

    private static ForegroundAppInfo GetInfo(IntPtr window)
    {
        var title = new StringBuilder(256);
        GetWindowText(window, title, title.Capacity);
        var threadId = GetWindowThreadProcessId(window, out var processId);
        string exePath;
        try
        {
            exePath = Process.GetProcessById((int)processId).MainModule?.FileName ?? "";
        }
        catch (Exception)
        {
            // Elevated or ended processes cannot be opened.
            exePath = "";
        }

        return new ForegroundAppInfo
        {
            Title = title.ToString(),
            ProcessId = (int)processId,
            ThreadId = (int)threadId,
            ExePath = exePath
        };
    }

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
}
