/*
 * Runs a report request through a separate WebView2 host process over two named pipes. Start
 * launches the host as a scheduled task, writes the request on an outbound pipe, deletes the task,
 * then waits for one reply line on a second, inbound pipe. The outbound connect waits up to 60
 * seconds for a pipe server, so the launch must come first. Pipe failures reach the caller as
 * IOException or TimeoutException, and a reply starting with "ERROR" is raised as an IOException.
 */
using System.IO.Pipes;
using log4net;
using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.Reports.Implementation.Helpers;
using Dratavo.DorriRo.Service.Contracts.Reports;

namespace Dratavo.DorriRo.Reports.Implementation;

internal class WebView2Service : IWebView2Service
{
    private static readonly ILog _logger = LogManager.GetLogger(typeof(WebView2Service));
    private const string _webView2TaskName = "DorriRoWebView2";
    private const string _webView2ProcessName = "Dratavo.DorriRo.Reports.WebView2Host.exe";

    /// <summary>
    /// Returns the host's single reply line. The scheduled task is removed once the request has
    /// been written, before waiting for the reply.
    /// </summary>
    public async Task<string> Start(WebViewRequestType request, string report, ReportScheduleDefinition scheduleDefinition, string chartData, string url)
    {
        StartWebView2();
        await writeToWebView2(request, url, report, chartData, scheduleDefinition);
        TaskSchedulerHelper.DeleteTask(_webView2TaskName);
        return await readFromWebView2();
    }

    private void StartWebView2()
    {
        // The host executable is expected in the same directory as this assembly.
        string? path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        if (path!.IsNullOrWhiteSpace())
        {
            throw new InvalidOperationException();
        }

        string processPath = Path.Combine(path, _webView2ProcessName);
        _logger.Debug("Starting WebView2 process");
        // Start later deletes the task under this same name.
        TaskSchedulerHelper.LaunchWebView2AsUser(_webView2TaskName, processPath);
    }

    /// <summary>
    /// Sends six lines in a fixed order: request name, url, report, chart data, language code,
    /// timezone. That order is the message format.
    /// </summary>
    private async Task writeToWebView2(WebViewRequestType request, string url, string report, string chartData, ReportScheduleDefinition scheduleDefinition)
    {
        _logger.Debug($"writeToWebView2Async");

        ArgumentNullException.ThrowIfNull(scheduleDefinition);

        string language = scheduleDefinition.language;

        // Assume the locale given has the format 'en-GB'
        if (string.IsNullOrEmpty(language) || (language.Length < 2))
        {
            language = "en-US";
        }

        // We just want the language component of the locale
        string locale = language[..2];

        string timezone = scheduleDefinition.timezone;
        // Stays empty when no timezone is given or it matches neither map. The ID map is tried
        // first, then TimeZoneMap.
        string trimmedTimezone = "";

        if (!string.IsNullOrEmpty(timezone))
        {
            string? interimTimezoneIdMatch;

            if (Resources.TimeZoneData.TimeZoneIdMap.TryGetValue(timezone, out interimTimezoneIdMatch))
            {
                trimmedTimezone = interimTimezoneIdMatch!;
            }
            else
            {
                if (Resources.TimeZoneData.TimeZoneMap.TryGetValue(timezone, out interimTimezoneIdMatch))
                {
                    trimmedTimezone = interimTimezoneIdMatch;
                }
            }
        }

        try
        {
            // Any failure from here to the last write, including the not-writable case, is
            // replaced by the generic "not connected" IOException below.
            await using var client = new NamedPipeClientStream(".", WebViewPipe.DorriRoWebViewServiceRoundTripMessages.ToString(), PipeDirection.Out);
            // Waits up to 60 seconds for the helper to create the pipe; past that the connect fails
            // and the catch below reports the pipe as not connected.
            await client.ConnectAsync(TimeSpan.FromSeconds(60), CancellationToken.None);
            if (!client.CanWrite)
            {
                _logger.Warn("Client: ERROR - Pipe is not writable. Ensure the pipe is connected before writing.");
                throw new IOException("Client: ERROR - Pipe is not writable. Ensure the pipe is connected before writing.");
            }

            await using var writer = new StreamWriter(client);
            // Without AutoFlush, the lines would sit in the writer's buffer rather than being
            // pushed to the pipe as each one is written.
            writer.AutoFlush = true;
            await writer.WriteLineAsync(request.ToString());
            await writer.WriteLineAsync(url);
            await writer.WriteLineAsync(report);
            await writer.WriteLineAsync(chartData);
            await writer.WriteLineAsync(locale);
            await writer.WriteLineAsync(trimmedTimezone);
            _logger.Debug("Client: Sent request.");
        }
        catch (Exception)
        {
            _logger.Warn("Client: ERROR - Write Pipe is not connected.");
            throw new IOException("Client: ERROR - Write Pipe is not connected.");
        }
    }

    private static async Task<string> readFromWebView2()
    {
        _logger.Debug($"readFromWebView2Async");

        try
        {
            await using NamedPipeClientStream client = new NamedPipeClientStream(".", WebViewPipe.DorriRoWebViewServiceHostMessages.ToString(), PipeDirection.In);

            using CancellationTokenSource cts = new(TimeSpan.FromSeconds(60));
            // One 60-second budget from cts covers both this connect and the wait for the reply.
            await client.ConnectAsync(cts.Token);

            if (!client.CanRead)
            {
                _logger.Warn("Client: ERROR - Pipe is not readable. Ensure the pipe is connected before reading.");
                throw new IOException("Client: ERROR - Pipe is not readable. Ensure the pipe is connected before reading.");
            }

            using StreamReader reader = new(client);
            Task<string?> readTask = reader.ReadLineAsync();
            // ReadLineAsync gets no token here, so the timeout is a race against a delay cancelled
            // by the same cts. The TimeoutException raised on loss is caught by the general
            // handler below and rethrown as IOException with its message.
            Task completedTask = await Task.WhenAny(readTask, Task.Delay(Timeout.Infinite, cts.Token));
            if (completedTask != readTask)
            {
                throw new TimeoutException("Client: ERROR - Timed out waiting for response from WebView2 pipe.");
            }

            // If the pipe closes without a line, this is null and is returned as is.
            string? responseStr = await readTask;
            if (responseStr != null && responseStr.StartsWith("ERROR", StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(responseStr);
            }

            return responseStr!;
        }
        catch (OperationCanceledException)
        {
            // Reached when the connect is cancelled by cts after 60 seconds.
            _logger.Warn("Client: ERROR - Operation timed out after 60 seconds.");
            throw new TimeoutException("Client: ERROR - Operation timed out after 60 seconds.");
        }
        catch (Exception ex)
        {
            // Every other failure, including the "ERROR" reply, leaves as an IOException carrying
            // the original message.
            _logger.Warn(ex.Message);
            throw new IOException(ex.Message);
        }
    }
}
