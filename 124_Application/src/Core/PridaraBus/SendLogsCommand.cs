/*
 * Exports logs to a file in the temp directory, uploads that file, and reports the upload outcome
 * by sending an event message whose kind encodes the result. The payload is an empty string.
 */
using System.Threading;
using System.Threading.Tasks;
using Application.Core.PridaraBus.Models;
using Application.Services;
using Domain.Enums;
using MediatR;
using Application.Abstractions;
using System.IO;
using Microsoft.Extensions.Logging;

namespace Application.Core.PridaraBus;

public record SendLogsCommand : IRequest;

internal sealed class SendLogsCommandHandler : IRequestHandler<SendLogsCommand>
{
    private readonly ILogger<SendLogsCommandHandler> _logger;
    private readonly ILogExporter _exporter;
    private readonly IDratavoFtpServer _ftp;
    private readonly IPridaraConnection _ipc;

    public SendLogsCommandHandler(ILogger<SendLogsCommandHandler> logger, ILogExporter exporter, IDratavoFtpServer ftp,
        IPridaraConnection ipc)
    {
        _logger = logger;
        _exporter = exporter;
        _ftp = ftp;
        _ipc = ipc;
    }

    public async Task Handle(SendLogsCommand request, CancellationToken cancellationToken)
    {
        string filepath = await _exporter.ExportLogs(Path.GetTempPath());
        // The exporter's returned path is checked on disk. If no file exists there, only an error
        // is logged and no message is sent, so the receiver hears nothing.
        if (!File.Exists(filepath))
        {
            _logger.LogError("Exporting logs failed.");
            return;
        }

        FtpUploadStatus uploadStatus = await _ftp.Upload(filepath);
        // FTP failures and any unlisted status both map to "send_logs_failed", and only an SSH
        // failure gets its own kind.
        string eventKind = uploadStatus switch
        {
            FtpUploadStatus.Succeeded => "send_logs_success",
            FtpUploadStatus.FtpFailed => "send_logs_failed",
            FtpUploadStatus.SshFailed => "send_logs_failed_ssh",
            _ => "send_logs_failed"
        };

        IpcMessage ipcMessage = new IpcMessage
        {
            Kind = eventKind,
            Data = ""
        };

        await _ipc.Write(ipcMessage, cancellationToken);
    }
}
