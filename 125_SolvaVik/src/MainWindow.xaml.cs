using log4net;
using Microsoft.Extensions.Logging;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Web.WebView2.Core;
using SolvaVik.Classes;
using SolvaVik.Enums;
using SolvaVik.Interfaces;
using SolvaVik.Models;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows;
using Windows.Networking.Connectivity;

namespace SolvaVik
{
    public partial class MainWindow
    {
        #region Private Members

        // Private Readonly Members
        private readonly ILogger<MainWindow> _logger;

        private readonly ILogHandler _logHandler;

        private readonly JsonSerializerOptions _jsonSerializerOptions;
        private readonly Queue<WebMessage> _webMessageQueue;

        private readonly IAgentCommHandler _agentCommHandler;
        private readonly INetworkStatusService _networkStatusService;
        private readonly IStorageService _storageService;
        private readonly IFileService _fileService;
        private readonly INotificationHandler _notificationHandler;
        private readonly IChatPipeServer _chatPipeServer;

        private readonly Dictionary<WebMessageType, Action<MainWindow, WebMessage>> _messageHandlers;

        // Private Members
        private ClientState? _prevClientState;

        private bool _isWebViewInitialized;

        // Initialization flags
        private bool _hasNavigated;

        #endregion

        #region Public Members

        public static string WebViewSourcePath => $"https://xsightlivesupport.windowsclient/index.html";

        #endregion

        #region Constructor and Initialization

        private bool _initialShow = true;
        private readonly TaskCompletionSource _initCoreWebViewTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public MainWindow(
            IAgentCommHandler agentCommHandler,
            IStorageService storageService,
            IFileService fileService,
            INetworkStatusService networkStatusService,
            INotificationHandler notificationHandler,
            IChatPipeServer chatPipeServer,
            ILogHandler logHandler,
            ILogger<MainWindow> logger)
        {
            InitializeComponent();
            _logger = logger;
            _agentCommHandler = agentCommHandler;
            _networkStatusService = networkStatusService;
            _storageService = storageService;
            _fileService = fileService;
            _notificationHandler = notificationHandler;
            _chatPipeServer = chatPipeServer;
            _logHandler = logHandler;
            _jsonSerializerOptions = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            _webMessageQueue = new Queue<WebMessage>();
            _messageHandlers = new Dictionary<WebMessageType, Action<MainWindow, WebMessage>>();
            WebView.DefaultBackgroundColor = System.Drawing.Color.Transparent;

            StateChanged += OnWindowStateChanged;

            InitializeHandlers();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            _ = InitializeCoreWebview().ContinueWith(
                t => _logger.LogError(t.Exception, "Core WebView2 initialization failed."),
                TaskContinuationOptions.OnlyOnFaulted);
            _ = Task.Run(InitializeNetworkStatus);
        }

        private void InitializeHandlers()
        {
            _agentCommHandler.ExecuteRequest = ExecuteRequest;
            _agentCommHandler.AgentConnectionStatusChangedEvent += OnAgentConnectionStatusChanged;
            _logger.LogDebug("Initialized agent communication handler.");

            _notificationHandler.ExecuteRequest = ExecuteRequest;
            _logger.LogDebug("Initialized notification handler.");

            NetworkInformation.NetworkStatusChanged += _ => _networkStatusService.UpdateNetworkStatus();
            _networkStatusService.NetworkStatusChanged += OnNetworkStatusServiceChanged;

            InitializeMessageHandlers();
        }

        private void InitializeMessageHandlers()
        {
            //Messages sent to the WebClient
            var webClientMessages = new[]
            {
                WebMessageType.ToClientMux,
                WebMessageType.NotificationEvent,
                WebMessageType.ClientStateUpdate,
                WebMessageType.WakeUp,
                WebMessageType.LiveSupportConfiguration,
                WebMessageType.DeviceName,
                WebMessageType.SupportQueues,
                WebMessageType.AttachmentsConfiguration
            };

            foreach (var msgType in webClientMessages)
            {
                _messageHandlers[msgType] = (mw, msg) => mw.SendToWebClient(msg);
            }

            // Application Actions
            _messageHandlers[WebMessageType.AppDetails] = (mw, _) => mw.SendToWebClient(mw.GetAppDetailsMessage());

            // Agent Messages
            var agentMessages = new[]
            {
                WebMessageType.ToAgentMux,
                WebMessageType.SessionEnded,
                WebMessageType.ConnectionStatusUpdate,
            };

            foreach (var msgType in agentMessages)
            {
                _messageHandlers[msgType] = (mw, msg) => mw._agentCommHandler.Send(msg);
            }
            _messageHandlers[WebMessageType.ShowWindow] = (mw, _) => mw.ShowWindow();
            _messageHandlers[WebMessageType.MinimizeToTray] = (mw, _) => mw.Hide();

            //Notifications
            _messageHandlers[WebMessageType.Notification] = (mw, msg) =>
            {
                var notification = mw.ParsePayload<Notification>(msg.Payload);
                mw._notificationHandler.Show(notification);
            };
            _messageHandlers[WebMessageType.NotificationDismiss] = (mw, msg) => mw._notificationHandler.Dismiss(msg.Payload);
            _messageHandlers[WebMessageType.NotificationDismissGroup] = (mw, msg) => mw._notificationHandler.DismissGroup(msg.Payload);

            // Logging
            _messageHandlers[WebMessageType.Log] = (mw, msg) =>
            {
                var logMessage = mw.ParsePayload<LogMessage>(msg.Payload);
                mw._logHandler.LogMessage(logMessage);
            };

            _messageHandlers[WebMessageType.LogEventLevel] = (mw, msg) =>
            {
                if (Enum.TryParse<LogEventLevel>(msg.Payload, out var level))
                {
                    Classes.LoggerFactory.HandleLogLevelChange(level);
                }
            };

            // Logging
            _logger.LogDebug("Initialized message handlers");
        }

        private void InitializeNetworkStatus()
        {
            _networkStatusService.UpdateNetworkStatus();
            _logger.LogDebug("Initialized network status service and updated current status.");
        }


        private async Task InitializeCoreWebview()
        {
            // Set up WebView2 environment and navigate to the web client
            var localData = Path.Combine([
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "DRATAVO",
                "DorriRo",
                "DorriRoChat",
                "WebView2UserData"
            ]);

            Directory.CreateDirectory(localData);

            CoreWebView2Environment cwvEnvironment = await CoreWebView2Environment.CreateAsync(userDataFolder: localData);
            await WebView.EnsureCoreWebView2Async(cwvEnvironment);
            var cwv = WebView.CoreWebView2;
            var dist = Path.Combine(AppContext.BaseDirectory, "dist", "webrtcclient");
            cwv.SetVirtualHostNameToFolderMapping("xsightlivesupport.windowsclient",
                dist, CoreWebView2HostResourceAccessKind.Allow);

            _logger.LogDebug("Virtual host name mapped to shared data folder");

            _ = await cwv.AddScriptToExecuteOnDocumentCreatedAsync("window.prod = true;");

            cwv.Settings.AreBrowserAcceleratorKeysEnabled = false;
#if DEBUG
            cwv.Settings.AreDevToolsEnabled = true;
#else
            cwv.Settings.AreDevToolsEnabled = false;
#endif
            cwv.Settings.IsPinchZoomEnabled = false;
            cwv.Settings.IsStatusBarEnabled = false;
            cwv.WebMessageReceived += OnMessageFromWebClient;
            cwv.PermissionRequested += PermissionRequested;
            cwv.NewWindowRequested += NewWindowRequested;

            WebView.CoreWebView2.AddHostObjectToScript("nativeStorageService", _storageService);
            WebView.CoreWebView2.AddHostObjectToScript("nativeFileService", _fileService);

            WebView.NavigationCompleted += (_, e) => WebView2_NavigationCompleted(WebView, e);

            _initCoreWebViewTcs.TrySetResult();
            _logger.LogDebug("Core WebView2 environment initialized successfully.");

            // Navigate automatically after both initializations complete
            _ = NavigateWhenReadyAsync();
        }

        private void WebView2_NavigationCompleted(object? o, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                _logger.LogDebug("WebView2 navigation completed successfully.");
                _isWebViewInitialized = true;
                _notificationHandler.DismissAll();
                HandleQueue();
            }
            else
            {
                _logger.LogError("WebView2 navigation failed: {Status}", e.WebErrorStatus);
            }
        }

        private static void PermissionRequested(object? sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            if (e.PermissionKind is CoreWebView2PermissionKind.Microphone or CoreWebView2PermissionKind.Camera)
            {
                e.State = CoreWebView2PermissionState.Allow;
                e.Handled = true;
            }
        }

        private void NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            args.Handled = true;
            if (Uri.TryCreate(args.Uri, UriKind.Absolute, out var uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
            {
                _ = Windows.System.Launcher.LaunchUriAsync(uri);
            }
        }

        private void OnNetworkStatusServiceChanged(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                _logger.LogDebug("Network connection status update: {IsConnected}", _networkStatusService.CurrentStatus.IsConnected);
                PushClientStateUpdate();
            });
        }

        private void PushClientStateUpdate()
        {
            ClientState state = new(
                IsActive: IsActive,
                IsConnected: _agentCommHandler.IsConnected
            );

            if (_prevClientState == state)
            {
                return; // No change in client state, skip update
            }

            _logger.LogDebug("Pushing client state update: {State}", state);
            ExecuteRequest(WebMessageType.ClientStateUpdate, state);
            _prevClientState = state;
        }

        private void OnAgentConnectionStatusChanged(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(() => PushClientStateUpdate());
        }

        private void OnMessageFromWebClient(object? sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            var message = JsonSerializer.Deserialize<WebMessage>(args.WebMessageAsJson, _jsonSerializerOptions);

            if (message is not null)
            {
                ExecuteRequest(message);
            }
        }

        private void ExecuteRequest(WebMessageType type, object payload)
        {
            var serialized = JsonSerializer.Serialize(payload, _jsonSerializerOptions);
            ExecuteRequest(new WebMessage { Type = type, Payload = serialized });
        }

        private void ExecuteRequest(WebMessage message)
        {
            if (message.Type is not WebMessageType.Log)
            {
                _logger.LogDebug("Executing request: {Message}", message);
            }

            if (_messageHandlers.TryGetValue(message.Type, out var handler))
            {
                handler(this, message);
            }
            else
            {
                _logger.LogWarning("Unhandled message type: {Type}", message.Type);
            }
        }

        #region Message Handling

        private static string? GetAppVersion()
        {
            var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            return FileVersionInfo.GetVersionInfo(executingAssembly.Location).FileVersion;
        }

        private WebMessage GetAppDetailsMessage()
        {
            _logger.LogDebug("Getting application details message.");
            var version = GetAppVersion();
            var osDetails = "Windows " + Environment.OSVersion.Version;
            var details = new { Version = version, OSDetails = osDetails };
            var serializedDetails = JsonSerializer.Serialize(details, _jsonSerializerOptions);

            return new WebMessage
            {
                Type = WebMessageType.AppDetails,
                Payload = serializedDetails
            };
        }

        private void SendToWebClient(WebMessage message)
        {
            if (!_isWebViewInitialized || _webMessageQueue.Count > 0)
            {
                if (message.Type is WebMessageType.ClientStateUpdate)
                {
                    RemoveExistingClientStateUpdate();
                }
                _webMessageQueue.Enqueue(message); // Queue the message if WebView2 is not initialized yet
            }
            else
            {
                _SendToWebClient(message);
            }
        }

        private void RemoveExistingClientStateUpdate()
        {
            // Remove any existing client state update from the queue
            var queueCount = _webMessageQueue.Count;
            for (int i = 0; i < queueCount; i++)
            {
                var queuedMessage = _webMessageQueue.Dequeue();
                if (queuedMessage.Type is WebMessageType.ClientStateUpdate)
                {
                    continue; // Existing message dropped; keep cycling so the remaining order is preserved.
                }
                _webMessageQueue.Enqueue(queuedMessage);
            }
        }

        private T? ParsePayload<T>(string payload) where T : class
        {
            if (string.IsNullOrWhiteSpace(payload))
                return null;
            return JsonSerializer.Deserialize<T>(payload, _jsonSerializerOptions);
        }

        #endregion
        #region Web interop

        private void HandleQueue()
        {
            while (_webMessageQueue.TryDequeue(out var queuedMessage))
            {
                _SendToWebClient(queuedMessage);
            }
        }

        private void _SendToWebClient(WebMessage message)
        {
            var webMessage = JsonSerializer.Serialize(message, _jsonSerializerOptions);
            Dispatcher.Invoke(() =>
            {
                WebView.CoreWebView2.PostWebMessageAsJson(webMessage);
            });
        }

        private async Task NavigateWhenReadyAsync()
        {
            await _initCoreWebViewTcs.Task;

            _logger.LogDebug("WebView2 is initialized, proceeding with navigation.");

            if (_hasNavigated)
            {
                // Avoid multiple navigations
                return;
            }
            _hasNavigated = true;

            // Navigate to the web client URL
            WebView.Source = new Uri(WebViewSourcePath);

            _logger.LogDebug("WebView source set.");

            _chatPipeServer.Start();
            _logger.LogDebug("ChatPipeServer started.");
        }
        #endregion

        #endregion

        #region Window Management

        private void CenterWindowOnScreen()
        {
            var workingArea = SystemParameters.WorkArea;
            Left = workingArea.Left + (workingArea.Width - Width) / 2;
            Top = workingArea.Top + (workingArea.Height - Height) / 2;
        }

        public void ShowWindow()
        {
            if (!Dispatcher.CheckAccess())
            {
                _logger.LogDebug("Dispatcher does not have access, invoking ShowWindow on the dispatcher.");
                Dispatcher.Invoke(ShowWindow);
                return;
            }
            if (_initialShow)
            {
                _logger.LogDebug("Initial show of the window, centering on screen.");
                CenterWindowOnScreen();
                _initialShow = false;
            }

            _ShowWindow();
        }

        private void _ShowWindow()
        {
            _logger.LogDebug("Showing main window.");
            Activate();
            if (WindowState != WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            ShowInTaskbar = true;
            Show();
        }


        private void OnWindowStateChanged(object? sender, EventArgs e)
        {
            UpdateWindowUi();
        }

        public void UpdateWindowUi()
        {
            if (WindowState == WindowState.Maximized)
            {
                _logger.LogDebug("Window is maximized, updating UI accordingly.");
                WindowBorder.Margin = new Thickness(8, 8, 8, 0);
                WindowBorder.BorderThickness = new Thickness(0);
                MaximizeIcon.Text = "\uE923";
                MaximizeRestoreButton.ToolTip = "Restore";
            }
            else
            {
                _logger.LogDebug("Window is not maximized, updating UI accordingly.");
                WindowBorder.Margin = new Thickness(0);
                WindowBorder.BorderThickness = new Thickness(1);
                MaximizeIcon.Text = "\uE922";
                MaximizeRestoreButton.ToolTip = "Maximize";
            }
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void MaximizeRestore_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            _logger.LogDebug("Close button clicked, hiding the window.");
            Close();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Topmost = true;
            Topmost = false;
            PushClientStateUpdate();
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            PushClientStateUpdate();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
            PushClientStateUpdate();
        }

        #endregion
    }
}
