using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace SolvaVik.Classes;

/// <summary>
/// Listens for "Open" requests from a second instance of the app
/// via a named event. When signaled, restores and activates this instance.
/// </summary>
internal static class AppSignalListener {
    private const string AppName = "CytaNex";
    private const string InstanceSignalName = @"CytaNexInstance";

    public static void Start(IHost host) {
        // Runs on a pool thread because WaitOne blocks until another instance signals the named
        // event.
        Task.Run(() => {
            // Opens the event if it already exists or creates it; AutoReset lets one signal wake
            // one wait.
            using var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, InstanceSignalName);
            while (!Application.Current.Dispatcher.HasShutdownStarted) {
                waitHandle.WaitOne();
                // Rechecked after waking so a signal arriving during shutdown does not touch a
                // closing dispatcher.
                if (Application.Current.Dispatcher.HasShutdownStarted)
                    break;
                // Window calls must run on the UI thread; Invoke blocks this loop until ShowWindow
                // returns.
                Application.Current.Dispatcher.Invoke(() => {
                    host.Services.GetRequiredService<MainWindow>().ShowWindow();
                });
            }
        });
    }
}
