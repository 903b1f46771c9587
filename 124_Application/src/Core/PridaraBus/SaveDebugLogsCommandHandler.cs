/*
 * Exports debug logs into a directory given by the caller and reports the outcome to the UI as an
 * IpcMessage over IPridaraConnection. The directory is checked first, and a missing one is only
 * logged. Otherwise the export runs through ILogExporter, and either success or failure is sent as
 * one message.
 */
using Application.Core.PridaraBus.Models;
using Application.Services;
using MediatR;
using Microsoft.Extensions.Logging;
using Application.Abstractions;

namespace Application.Core.PridaraBus;

internal sealed class SaveDebugLogsCommandHandler : IRequestHandler<SaveDebugLogsCommand>
{
    private readonly ILogger<SaveDebugLogsCommandHandler> _logger;
    private readonly ILogExporter _logExporter;
    private readonly IPridaraConnection _pridaraConnection;

    public SaveDebugLogsCommandHandler(
        ILogger<SaveDebugLogsCommandHandler> logger, 
        ILogExporter logExporter,
        IPridaraConnection pridaraConnection
    )
    {
        _logger = logger;
        _logExporter = logExporter;
        _pridaraConnection = pridaraConnection;
    }

    public async Task Handle(SaveDebugLogsCommand request, CancellationToken cancellationToken)
    {
        // Only existence is checked here, and the early return means the connection receives no
        // reply at all.
        if (!Directory.Exists(request.Target))
        {
            _logger.LogError("Directory {Dir} does not exist", request.Target);
            return;
        }

        bool failed = false;
        string archivePath = "";
        // Any exception from the export is caught but neither rethrown nor logged. archivePath
        // then stays empty, so a "save_logs_failed" message carries an empty string as Data.
        try
        {
            archivePath = await _logExporter.ExportLogs(request.Target);
        }
        catch (Exception)
        {
            failed = true;
        }
        
        var payload = new IpcMessage
        {
            Kind = failed ? "save_logs_failed" : "save_logs_success",
            Data = archivePath
        };
        await _pridaraConnection.Write(payload, cancellationToken);
    }
}
