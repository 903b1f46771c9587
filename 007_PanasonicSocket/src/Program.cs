/*
 * Runs the Panasonic battery socket as a Windows service host. Main configures the static Serilog
 * logger first, since the host's logging reads it. It then probes the battery device, and the
 * result, stored in IsSmartBattery, decides later whether battery data is collected. It runs the
 * host until it stops, and finally releases the device only if the probe succeeded.
 */
using Microsoft.Extensions.Hosting;
using Panasonic.Toughbook.DeviceManagement;
using Serilog;
using Serilog.Sinks.SystemConsole.Themes;

namespace PanasonicSocket;

public static class Program
{
    /// <summary>
    /// Set by InitDevice before the host starts, then read by the collection feature before each
    /// data request.
    /// </summary>
    public static bool IsSmartBattery { get; set; } = false;

    public static async Task Main(string[] args)
    {
        // Console and file use the same template. The file sink rolls daily and at 10485760 bytes
        // (10 MiB), keeps 10 files, and is opened shared so other processes can write to the same
        // log.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Debug().Enrich.WithThreadId()
            .WriteTo.Console(outputTemplate: "[{Timestamp:dd-MM-yy HH:mm:ss:ff}] [{Level:u3}] [{ThreadId:00}] <{SourceContext}> {Message:lj} {NewLine}{Exception}", theme: AnsiConsoleTheme.Code)
            .WriteTo.File(Utils.Constants.LogPath, outputTemplate: "[{Timestamp:dd-MM-yy HH:mm:ss:ff}] [{Level:u3}] [{ThreadId:00}] <{SourceContext}> {Message:lj} {NewLine}{Exception}", fileSizeLimitBytes: 10485760, shared: true, rollingInterval: RollingInterval.Day, retainedFileCountLimit: 10, rollOnFileSizeLimit: true)
            .CreateLogger();

        Log.Logger.Information("Starting Windows Panasonic Socket service");
        AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

        // Must run before RunService, because the collection feature reads the flag this sets once
        // requests begin.
        InitDevice();

        try
        {
            await RunService(IsSmartBattery);
        }
        catch (Exception ex)
        {
            Log.Logger.Error("Application crashed: {Message}", ex.Message);
        }
        finally
        {
            Dispose();
        }
    }

    private static async Task RunService(bool isSmartBattery)
    {
        var builder = Host
            .CreateDefaultBuilder()
            .ConfigureServices(x => { x.AddPanasonicSocketServices(isSmartBattery); })
            .UseWindowsService();

        var host = builder.Build();

        await host.RunAsync();
    }

    private static void InitDevice()
    {
        try
        {
            // Any exception here, not only a missing device, leaves IsSmartBattery false, and the
            // service then runs without battery data.
            DeviceManager.Initialize();
            IsSmartBattery = true;
        }
        catch (Exception)
        {
            IsSmartBattery = false;
        }
    }

    private static void Dispose()
    {
        try
        {
            if (IsSmartBattery)
            {
                DeviceManager.Uninitialize();
            }

            Log.Logger.Information(nameof(Program));
        }
        catch (Exception ex)
        {
            Log.Logger.Error("Error on dispose {Message}", ex.Message);
        }
    }

    private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        Log.Logger.Error("Unhandled {Terminating} exception occured", args.IsTerminating ? "terminating" : "non-terminating");
        Log.Logger.Error("Callstack: {CallStack}", args.ExceptionObject);
        Log.Logger.Error("Panicked, bailing out!");
        Environment.Exit(1);
    }
}
