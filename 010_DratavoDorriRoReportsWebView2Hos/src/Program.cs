/*
 * Starts a WPF application that logs through log4net, runs a HiddenWebView2Window, and shuts the
 * application down from a background timer after sixty seconds.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Log4Net.AspNetCore;
using System.Windows;
using System.Windows.Interop;

namespace Dratavo.DorriRo.Reports.WebView2Host;

public class Program
{
    internal static ILogger Log { get; private set; }

    [STAThread]
    public static void Main()
    {
        Log = LoggerFactory.Create(builder =>
        {
            builder.ClearProviders();
            builder.AddLog4Net("Config\\logging.config", true);
        }).CreateLogger<Program>();

        Log.LogInformation("Starting HiddenWebView2Window");
        Application app = new();
        HiddenWebView2Window wnd = new();

        // The timer runs on a pool thread, so Shutdown is marshalled through the dispatcher to the
        // UI thread that owns the application.
        Task.Run(async () =>
        {
            await Task.Delay(TimeSpan.FromSeconds(60));
            Log.LogInformation("Timeout reached. Shutting down.");
            app.Dispatcher.Invoke(() => app.Shutdown());
        });

        // Blocks until Shutdown is called.
        app.Run(wnd);
    }
}
