/*
 * Builds a zip archive of diagnostic files in a given folder and returns the archive's path.
 * ExportLogs asks MediatR for the MobiControl configuration and the system-details API for device
 * data, and builds the archive name from them. It then gathers the log files and the database path
 * and copies each one that exists into the archive. Missing files and log-folder errors are logged
 * instead of stopping the export.
 */
using System.IO.Compression;

using Application.Abstractions;
using Application.Core.MobiControl;
using Application.Core.PridaraBus;

using MediatR;

using Microsoft.Extensions.Logging;
namespace Application.Services;

internal sealed class LogExporter : ILogExporter
{
    private readonly ILogger<LogExporter> _logger;
    private readonly ISender _sender;
    private readonly ISystemDetailsApi _systemDetails;

    public LogExporter(ILogger<LogExporter> logger, ISender sender, ISystemDetailsApi systemDetails)
    {
        _logger = logger;
        _sender = sender;
        _systemDetails = systemDetails;
    }
    public async Task<string> ExportLogs(string destinationFolder)
    {
        var mobiControlConfig = await _sender.Send(new GetMobiControlConfigQuery(), CancellationToken.None);
        var deviceInfo = await _systemDetails.GetSystemDetails();

        string archiveName = "DorriRo";
        if (!string.IsNullOrEmpty(mobiControlConfig.ServerAddresses))
        {
            // Keeps only the text before the first dot, so "abc.def" gives "abc"; a value starting
            // with a dot gives an empty prefix, and no server part is added.
            var serverPrefix = mobiControlConfig.ServerAddresses.Split('.').FirstOrDefault("");
            if (!string.IsNullOrEmpty(serverPrefix))
            {
                archiveName += $"_{serverPrefix}";
            }
        }

        // The local timestamp goes down to milliseconds, so two exports in the same second still
        // get different names; the other parts are inserted as they are.
        archiveName += $"_{DateTime.Now:dd-MM-yyyy_HH-mm-ss.fff}_{mobiControlConfig.DeviceId}_{deviceInfo.Manufacturer}_{deviceInfo.OsVersion}_{AgentHelper.GetDorriRoVersionString()}.zip";

        string archivePath = Path.Combine(destinationFolder, archiveName);
        _logger.LogInformation("Exporting logs to {Path}", archivePath);

        // Log files come first and the database last; existence is not checked here but per file
        // in the loop below.
        List<string> filesToArchive = [ .. LogFiles(), .. Database()];

        using ZipArchive archive = ZipFile.Open(archivePath, ZipArchiveMode.Create);
        // ZipFile.Open in Create mode makes a new file and throws if the path already exists. Each
        // entry is named by file name alone, so two sources with the same name would give
        // duplicate entries.
        foreach (var file in filesToArchive)
        {
            if (!Path.Exists(file))
            {
                _logger.LogWarning("File missing: {Filename}", file);
                continue;
            }

            var archivedFile = archive.CreateEntry(Path.GetFileName(file));
            // FileShare.ReadWrite lets the copy read log or database files that another process
            // still has open for writing.
            await using var sourceFileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            await using var archiveStream = archivedFile.Open();
            await sourceFileStream.CopyToAsync(archiveStream);
        }

        return archivePath;
    }

    /// <summary>
    /// Returns a single path under Program Files, made by spreading the segments into
    /// Path.Combine's params overload.
    /// </summary>
    private static IEnumerable<string> Database()
    {
        ReadOnlySpan<string> items =
            [
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            "DRATAVO",
                "DorriRo",
                "DRATAVO DorriRo Windows Agent",
                "Service",
                "DorriRoDB.db"
            ];

        return [Path.Combine([.. items])];
    }

    private List<string> LogFiles()
    {
        var logbasePath =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "DRATAVO",
                "DorriRo",
                "Logs"
            );

        List<string> files = [];

        // If either search throws, for example because the Logs folder is absent, the error is
        // logged and any files already collected are still returned.
        try
        {
            files.AddRange(Directory.GetFiles(logbasePath, "PRIDARA.*.log"));
            files.AddRange(Directory.GetFiles(logbasePath, "XCA.*.log"));
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to export logs from {Path}: {Error}", logbasePath, e.Message);
        }

        return files;
    }
}
