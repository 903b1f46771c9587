/*
 * Runs a hidden WebView2 browser as a one-shot worker that talks to a service over two named
 * pipes. Once the window loads, a background task reads six lines from the inbound pipe: request
 * type, URL, script options, script data, language and time zone. It then switches to the UI
 * thread to build a headless environment with that language, override the time zone and navigate.
 * When navigation completes, the request type chooses a page function, which is called with the
 * options and data. The page's posted reply, or any error text, goes to the outbound pipe, after
 * which the WebView is disposed and the application shuts down.
 */
using System.IO.Pipes;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Dratavo.DorriRo.Service.Contracts.Reports;
using System.Windows;
using System.Text.Json;

namespace Dratavo.DorriRo.Reports.WebView2Host;

/// <summary>
/// Nothing starts until the window is shown, because all the work begins in the Loaded handler.
/// </summary>
internal class HiddenWebView2Window : Window
{
    /// <summary>
    /// Created in the Loaded handler and set to null by CloseApplication, so methods that check it
    /// throw once shutdown has run.
    /// </summary>
    private WebView2? _webView;
    private string? _url;
    /// <summary>
    /// Compared against WebViewRequestType member names; a value that matches none of them runs no
    /// script.
    /// </summary>
    private string? _request;
    /// <summary>
    /// _options and _data are pasted verbatim into script text, so each line must already be a
    /// valid JavaScript expression, such as a JSON literal.
    /// </summary>
    private string? _options;
    private string? _data;

    internal HiddenWebView2Window()
    {
        Width = 1;
        Height = 1;
        // Together with the 1x1 size and no border, this keeps the window from appearing on any
        // monitor.
        Left = -10000; // Off-screen
        Top = -10000;
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        ShowInTaskbar = false;

        Program.Log.LogInformation("Preparing to start WebView2");

        Loaded += (_, _) =>
        {
            // Only the control is created here; its core is initialized later with the custom
            // environment once the pipe data arrives.
            _webView = new WebView2();
            Content = _webView;

            Program.Log.LogInformation("WebView2 started successfully");
            // This only catches failures to schedule the task. Because the task is discarded,
            // errors inside RunPipeServer are handled by its own catch.
            try
            {
                // Start the pipe server to wait for client connection
                _ = Task.Run(RunPipeServer);
            }
            catch (Exception webView2Exception)
            {
                Program.Log.LogError(webView2Exception, "Pipe server failed with an exception");
                CloseApplication();
            }
        };
    }

    private async Task RunPipeServer()
    {
        try
        {
            Program.Log.LogInformation("Starting NamedPipeServerStream for WebView2Service communication with pipe: {PipeName}",
                WebViewPipe.DorriRoWebViewServiceRoundTripMessages.ToString());
            Program.Log.LogInformation("Session ID: {SessionId}", System.Diagnostics.Process.GetCurrentProcess().SessionId);

            // Inbound only, and the server blocks until the service connects as a client.
            await using var pipeServer =
                new NamedPipeServerStream(WebViewPipe.DorriRoWebViewServiceRoundTripMessages.ToString(),
                    PipeDirection.In);
            using var reader = new StreamReader(pipeServer);
            /*
             * Received information encoding, one item per line:
             *    request type, url, script options, script data, language, timezone
             */
             
            Program.Log.LogInformation("Waiting for connection from WebView2Service");
            await pipeServer.WaitForConnectionAsync();
            Program.Log.LogInformation("Connection established with WebView2Service");
            
            
            // ReadLineAsync returns null for any line the client never sent. A null language later
            // counts as empty, and a null time zone is serialized as an empty string.
            _request = await reader.ReadLineAsync();
            _url = await reader.ReadLineAsync();
            _options = await reader.ReadLineAsync();
            _data = await reader.ReadLineAsync();

            var lang = await reader.ReadLineAsync();
            var timeZone = await reader.ReadLineAsync();

            Program.Log.LogInformation("Data received from client: Request: {Request}, URL: {Url}, Lang: {Lang}, TimeZone: {TimeZone}",
                _request, _url, lang, timeZone);

            // WebView2 must be used on the UI thread. The outer await finishes when the lambda
            // first yields, so failures after that point reach only the inner catch.
            await Dispatcher.InvokeAsync(async () =>
            {
                CoreWebView2Environment? environment = null;
                try
                {
                    Program.Log.LogInformation("Setting language and timezone for WebView2 environment");
                    try
                    {
                        // Probes for an installed runtime; when none is found, this throws
                        // WebView2RuntimeNotFoundException before any environment is built.
                        var version = CoreWebView2Environment.GetAvailableBrowserVersionString(null, null);
                        Program.Log.LogInformation("WebView2 Runtime version found: {Version}", version);
                        environment = await CreateEnvironmentAsync(lang!);
                    }
                    catch (WebView2RuntimeNotFoundException)
                    {
                        Program.Log.LogError("Neither WebView2 Runtime were found");
                        // The error is reported like a normal reply, and ProcessResponse then
                        // shuts the application down.
                        _ = ProcessResponse("ERROR: Neither WebView2 Runtime were found");
                        return;
                    }

                    ArgumentNullException.ThrowIfNull(_webView, nameof(_webView));
                    // Must finish before CoreWebView2 is touched, including the DevTools call in
                    // SetTimezone.
                    await _webView.EnsureCoreWebView2Async(environment);
                    // Applied before navigation so that page scripts already see the overridden
                    // time zone.
                    await SetTimezone(timeZone!);
                    Program.Log.LogInformation("WebView2 environment set successfully");

                    // Both handlers are attached before Navigate so that the completion and the
                    // reply cannot be missed.
                    _webView.CoreWebView2.NavigationCompleted += WebView_NavigationCompleted;
                    _webView.CoreWebView2.WebMessageReceived += CoreWebView2_WebMessageReceived;
                    Program.Log.LogInformation("Event handlers for navigation and message received set");

                    if (!string.IsNullOrEmpty(_url))
                    {
                        Program.Log.LogInformation("Navigating to URL: {Url}", _url);
                        _webView.CoreWebView2.Navigate(_url);
                    }
                    else
                    {
                        // With no navigation, NavigationCompleted never fires and no request
                        // script runs.
                        Program.Log.LogWarning("URL is empty or null, skipping navigation");
                    }
                }
                catch (Exception webView2Exception)
                {
                    Program.Log.LogError(webView2Exception, "An error occurred while setting up WebView2 or navigating");
                    _ = ProcessResponse("ERROR: An error occurred while setting up WebView2 or navigating " + webView2Exception.Message);
                }
            });
        }
        catch (Exception pipeServerException)
        {
            Program.Log.LogError(pipeServerException,
                "An error occurred while communicating with WebView2Service via NamedPipeServerStream.");
            _ = ProcessResponse("ERROR: An error occurred while communicating with WebView2Service via NamedPipeServerStream " + pipeServerException.Message);
        }
    }

    /// <summary>
    /// Runs after each completed navigation without inspecting e, so the request script runs
    /// whatever the navigation outcome.
    /// </summary>
    private async void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        switch (_request)
        {
            case nameof(WebViewRequestType.GenerateReportToPdf):
                await MakePdf();
                break;
            case nameof(WebViewRequestType.FormatCustomCsvForExportRequest):
                await FormatCustomCsv();
                break;
            case nameof(WebViewRequestType.FormatTableToCSV):
                await FormatTableToCsv();
                break;
            case nameof(WebViewRequestType.FormatCsvForExport):
                await FormatCsv();
                break;
        }
    }

    private async Task FormatCsv()
    {
        Program.Log.LogInformation("Processing request for CSV data retrieval");

        // For example, options {"a":1} and data [1,2] give window['formatCsvs']({"a":1}, [1,2],
        // true).
        var formatCsvsCommand =
            $"window['formatCsvs']({_options}, {_data}, true)";
        ArgumentNullException.ThrowIfNull(_webView, nameof(_webView));
        await _webView.CoreWebView2.ExecuteScriptAsync(formatCsvsCommand);
    }

    private async Task FormatCustomCsv()
    {
        Program.Log.LogInformation("Processing request for Custom CSV data retrieval");

        var formatCustomCsvCommand =
            $"window['formatCustomCsv']({_options}, {_data})";
        ArgumentNullException.ThrowIfNull(_webView, nameof(_webView));
        await _webView.CoreWebView2.ExecuteScriptAsync(formatCustomCsvCommand);
    }

    private async Task FormatTableToCsv()
    {
        Program.Log.LogInformation("Processing request to format table to CSV");

        // Calls a global function with the data only; no options are passed.
        var formatTableToCsv = "formatTableToCSV(" + _data + ")";
        ArgumentNullException.ThrowIfNull(_webView, nameof(_webView));
        await _webView.CoreWebView2.ExecuteScriptAsync(formatTableToCsv);
    }

    private async Task MakePdf()
    {
        Program.Log.LogInformation("Processing request for PDF generation");

        var makePdfCommand =
            $"window['makePdf']({_options}, {_data}, true)";
        // Uses the null-forgiving operator rather than the explicit check the other request
        // methods make.
        await _webView!.CoreWebView2.ExecuteScriptAsync(makePdfCommand);
    }

    private void CoreWebView2_WebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        var response = e.TryGetWebMessageAsString();

        Program.Log.LogInformation("Received message from WebView2 {Message}", response);

        // The page's string goes to the service unchanged, and the application closes after it is
        // sent.
        _ = ProcessResponse(response);
    }

    /// <summary>
    /// Opens the outbound pipe for a single message. Whether it succeeds or fails, it ends by
    /// closing the application.
    /// </summary>
    private async Task ProcessResponse(string message)
    {
        try
        {
            Program.Log.LogInformation("Starting NamedPipeServerStream for WebView2Service communication with pipe: {PipeName}",
                WebViewPipe.DorriRoWebViewServiceHostMessages.ToString());
            
            await using var pipeServer = new NamedPipeServerStream(WebViewPipe.DorriRoWebViewServiceHostMessages.ToString(),
                PipeDirection.Out);
            await using var writer = new StreamWriter(pipeServer);
            
            Program.Log.LogInformation("Waiting for connection from WebView2Service");
            await pipeServer.WaitForConnectionAsync();
            Program.Log.LogInformation("Connection established with WebView2Service");

            Program.Log.LogInformation("Sending message to WebView2Service");
            await writer.WriteLineAsync(message);
            // Flushing before disposal makes sure the line reaches the client before shutdown.
            await writer.FlushAsync();

            Program.Log.LogInformation("Message sent to WebView2Service successfully");
            Program.Log.LogInformation("Closing WebView2");
            CloseApplication();
        }
        catch (Exception pipeServerException)
        {
            Program.Log.LogError(pipeServerException,
                "An error occurred while communicating with WebView2Service via NamedPipeServerStream.");
            CloseApplication();
        }
    }

    private void CloseApplication()
    {
        // Callers include thread-pool continuations, while the WebView and Application.Shutdown
        // belong to the UI thread, so the call is marshalled there synchronously.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(() => CloseApplication());
            return;
        }

        // A second call after cleanup throws here, because _webView is already null.
        ArgumentNullException.ThrowIfNull(_webView,nameof(_webView));

        // CoreWebView2 is still null if initialization never completed, hence the null-conditional
        // call.
        _webView.CoreWebView2?.Stop();
        _webView.Dispose();
        _webView = null;
        Application.Current.Shutdown();
    }

    /// <summary>
    /// Creates a new CoreWebView environment that has the specified UI language.
    /// </summary>
    private static async Task<CoreWebView2Environment> CreateEnvironmentAsync(string lang,
        string? executablePath = null)
    {
        // Browser profile data is kept in a DorriRoWebView2 folder under the user's local
        // application data.
        var userDataFolder =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DorriRoWebView2");

        var options = new CoreWebView2EnvironmentOptions();
        // The trailing spaces keep appended arguments separate; for example, lang "de-DE" gives
        // "--no-sandbox --headless --lang=de-DE ".
        var additionalBrowserArguments = "--no-sandbox --headless ";
        if (!string.IsNullOrEmpty(lang))
        {
            additionalBrowserArguments += $"--lang={lang} ";
        }

        options.AdditionalBrowserArguments = additionalBrowserArguments;

        // A null executablePath makes CreateAsync use the installed runtime.
        return await CoreWebView2Environment.CreateAsync(executablePath, userDataFolder, options);
    }

    private async Task SetTimezone(string timeZone)
    {
        // Serialize adds the quotes and escaping, so "Europe/Berlin" becomes { "timezoneId":
        // "Europe/Berlin" }.
        var timeZoneReplacePayload = "{ \"timezoneId\": " + JsonSerializer.Serialize(timeZone ?? string.Empty) + " }";
        try
        {
            ArgumentNullException.ThrowIfNull(_webView, nameof(_webView));
            await _webView.CoreWebView2.CallDevToolsProtocolMethodAsync("Emulation.setTimezoneOverride",
                timeZoneReplacePayload);
            Program.Log.LogInformation("Timezone set to: {TimeZone}", timeZone);
        }
        catch (Exception ex)
        {
            Program.Log.LogError(ex, "Failed to set timezone");
            // Rethrown so the setup catch sends an error reply and skips navigation.
            throw;
        }
    }
}
