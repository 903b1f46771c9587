/*
 * Runs the WPF application as a single instance: a named mutex tells the first process apart from
 * later ones, and a later process sets a named event and shuts down. The first process builds and
 * starts a generic host whose container supplies the main window and the chat, storage,
 * notification and logging services. It then shows the window and hands the host to
 * AppSignalListener once the window has rendered. A tray icon appears after a short delay and sets
 * the same named event on left click. On exit the mutex, tray icon and host are released in that
 * order.
 */
using System.Threading;
using log4net;
using log4net.Config;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SolvaVik.Classes;
using SolvaVik.Interfaces;
using SolvaVik.Properties;
using SolvaVik.Services;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace SolvaVik
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public sealed partial class App : Application
    {
        /// <summary>
        /// Held from startup until exit, but released only when _ownsMutex is true, because
        /// ReleaseMutex throws on a thread that does not own the mutex.
        /// </summary>
        private Mutex _mutex;
        private NotifyIcon _trayIcon;
        private bool _ownsMutex;
        private IHost _appHost;
        private ILogger<App> _logger;

        private const string AppName = "CytaNex";
        /// <summary>
        /// Name of the auto-reset event that SignalExistingInstanceToShow sets; it is built from
        /// AppName so the two names stay paired.
        /// </summary>
        private const string InstanceSignalName = AppName + "Instance";

        private static IHost CreateHost()
        {
            return Host.CreateDefaultBuilder()
                .ConfigureServices((_, services) =>
                {
                    services.AddSingleton<MainWindow>();

                    // for chat (pipe) service
                    services.AddSingleton<IAgentCommHandler, AgentCommHandler>();
                    services.AddSingleton<INetworkStatusService, NetworkStatusService>(); // for network status
                    services.AddSingleton<IStorageService,StorageService>(); // for saving chat data
                    services.AddSingleton<IFileService,FileService>(); // for saving file attachments

                    // for toast notifications
                    services.AddSingleton<INotificationHandler, NotificationHandler>();
                    services.AddSingleton<IChatPipeServer, DorriRoChatPipeServer>();
 
                    // for receiving logs from the web UI
                    services.AddSingleton<ILogHandler>(provider =>
                    {
                        var loggerFactory = provider.GetRequiredService<ILoggerFactory>();
                        var logger = loggerFactory.CreateLogger("AngularLogger");
                        return new LogHandler(logger);
                    });

                    services.AddLogging(config =>
                    {
                        // Removes the default builder's providers, leaving log4net at Trace level
                        // as the only sink.
                        config.ClearProviders();
                        // Read settings from external Log4Net config file
                        config.AddLog4Net("Config/log4net.config");
                        config.SetMinimumLevel(LogLevel.Trace);
                    });
                })
                .Build();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // With initiallyOwned true the first process owns the mutex at once; createdNew comes
            // back false when another process already created it.
            _mutex = CreateNamedMutex(out var createdNew);
            _ownsMutex = createdNew;
            if (!createdNew)
            {
                _logger?.LogDebug("Existing instance found. Shutting down new instance.");

                // Shutdown only queues the exit, so the signal below still runs. The return skips
                // host creation, so OnExit later sees _ownsMutex false and a null host.
                Current.Shutdown();
                SignalExistingInstanceToShow();
                return;
            }

            // The host must start before _logger is resolved, because the exception handlers and
            // OnExit use it.
            _appHost = CreateHost();
            _appHost.Start();
            _logger = _appHost.Services.GetRequiredService<ILogger<App>>();

            base.OnStartup(e);

            MainWindow mainWindow = _appHost.Services.GetRequiredService<MainWindow>();
            // The listener starts only after the window's first render.
            mainWindow.ContentRendered += (_, _) => AppSignalListener.Start(_appHost);
            mainWindow.Show();

            // Handle unhandled exceptions globally
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // Initialize Tray Icon
            _trayIcon = InitializeTrayIcon();
        }

        private static Mutex CreateNamedMutex(out bool createdNew)
        {
            return new Mutex(true, AppName, out createdNew);
        }

        private static NotifyIcon InitializeTrayIcon()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var titleAttribute = assembly.GetCustomAttribute<AssemblyTitleAttribute>();

            var trayIcon = new NotifyIcon
            {
                Text = titleAttribute?.Title,
                Icon = SolvaVik.Properties.Resources.DorriRoChatLogo,
                Visible = false
            };

            // Keeps the icon hidden for 1.5 seconds; the tick stops the timer first, so it fires
            // once.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                trayIcon.Visible = true;
            };
            timer.Start();

            // Handle tray icon click
            trayIcon.Click += TrayIconOnClick;

            return trayIcon;
        }

        private static void TrayIconOnClick(object sender, EventArgs e)
        {
            // On a left click, show the main window
            if (((MouseEventArgs)e).Button == MouseButtons.Left)
            {
                SignalExistingInstanceToShow();
            }
        }

        private static void SignalExistingInstanceToShow()
        {
            // Opens the named event or creates it. With AutoReset, each Set releases one waiter
            // and then resets; disposing closes only this handle.
            using var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, InstanceSignalName);
            waitHandle.Set();
        }

        private void App_DispatcherUnhandledException(object sender,
            DispatcherUnhandledExceptionEventArgs e)
        {
            _logger?.LogError(e.Exception, "An unhandled exception occurred while dispatching.");
            // Marking the exception as handled after logging keeps the dispatcher loop running.
            e.Handled = true; // Prevent the application from crashing
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; other objects are not logged.
            if (e.ExceptionObject is Exception exception)
            {
                _logger?.LogError(exception, "An unhandled exception occurred.");
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_ownsMutex)
            {
                _mutex?.ReleaseMutex();
                _mutex?.Dispose();
            }

            _trayIcon?.Dispose();
            _logger?.LogDebug("Disposed of mutex and tray icon.");

            // Blocks the UI thread until every hosted service has stopped.
            _appHost?.StopAsync().GetAwaiter().GetResult();
            _logger?.LogDebug("Application host stopped.");

            // Sets the instance event one last time before the base class finishes the exit.
            SignalExistingInstanceToShow();
            base.OnExit(e);
        }
    }
}
