using System;
using System.Threading.Tasks;
using log4net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.UserSecrets;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IdaHost.Utils;
using Ida.Server.Utils;
using Dratavo.DorriRo.LiveSupport.Host.Common;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;
using Ida.Server.Logging;

#pragma warning disable CS8602

namespace Ida.Host;

/// <summary>
/// Service entry point
/// </summary>
public class Program
{
    private const string LogConfigFilePath = "Config/logging.config";

    /// <summary>
    /// This is our main entry function.
    /// Builds the host, initializes the service container,
    /// hooks up global exception logging and runs the host
    /// </summary>
    /// <param name="args">command line arguments</param>
    public static void Main(string[] args)
    {
        var host = CreateHostBuilder(args).Build();
        // Configure service provider
        ContainerExtensions.Init(host.Services);

        // Runs after Init so the handlers are attached once the service container is ready, but
        // before the host starts running.
        OnInit();

        host.Run();
    }

	/// <summary>
	/// Real init flow where all containers are ready to be used
	/// </summary>
	static void OnInit()
	{
		// Logs the fatal error, then flushes for up to 1000 ms so it reaches the log before the
		// process ends.
		AppDomain.CurrentDomain.UnhandledException += (_, eventArgs) =>
		{
			var log = LogManager.GetLogger(typeof(Program));
			log?.Fatal("An unhandled exception occurred.", eventArgs.ExceptionObject as Exception);
			LogManager.Flush(1000);
		};
		TaskScheduler.UnobservedTaskException += (_, eventArgs) =>
		{
			var log = LogManager.GetLogger(typeof(Program));
			log?.Error("An unobserved task exception occurred.", eventArgs.Exception);
			// Marking the exception observed keeps it from escalating under runtimes configured to
			// throw on unobserved task exceptions.
			eventArgs.SetObserved();
		};
	}

	static IHostBuilder CreateHostBuilder(string[] args) =>
        Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args) 
            .ConfigureAppConfiguration( (HostBuilderContext _, IConfigurationBuilder configBuilder) =>
            {
                // Both JSON files are required, so startup fails if either is missing; later
                // sources override keys from earlier ones.
                configBuilder.AddJsonFile("locationService.json");
                configBuilder.AddJsonFile("appconfig.json");
                configBuilder.Add(new DorriRoConfigAdapter());
                configBuilder.AddMellerexConfigurations();
            })
            .ConfigureLogging((context, logging) => {
                // Removes the default providers, so only the providers added below receive log
                // output.
                logging.ClearProviders();
                logging.AddProvider(new MsLoggerProvider(context.Configuration));
                // With watch set, edits to the logging config file are picked up while the service
                // runs.
                logging.AddLog4Net(LogConfigFilePath, watch: true);

                // GetSection never returns null, so this branch always runs and the console
                // appender is always added.
                if (context.Configuration.GetSection("Console") != null)
                {
                    CustomConsoleAppender.AddSimpleConsole();
                }
            })
            .ConfigureServices( (HostBuilderContext hostContext, IServiceCollection services) => {
                services.Register(hostContext.Configuration);
                services.AddHostedService<Worker>(); // registering BackgroundService to Host(!)
            }).UseWindowsService(); // set service to run under windows
}
