/*
 * Uploads a local file over SFTP and reports the outcome as an FtpUploadStatus. Upload checks that
 * the file exists, connects with a ten-second timeout, then writes the file into a fixed remote
 * folder. Each failure point is mapped to a status value, and only a missing file raises an
 * exception.
 */
using Application.Abstractions;

using Domain.Enums;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Renci.SshNet;

namespace Infrastructure.Services;

internal sealed class DratavoFtpServer : IDratavoFtpServer
{
    private readonly ILogger<DratavoFtpServer> _logger;

    public DratavoFtpServer(ILogger<DratavoFtpServer> logger)
    {
        _logger = logger;
    }

    public async Task<FtpUploadStatus> Upload(string filepath)
    {
        // A missing file is logged first and is the one case reported by an exception rather than
        // a status.
        if (!File.Exists(filepath))
        {
            _logger.LogError("File does not exist: {FilePath}", filepath);
            throw new FileNotFoundException();
        }

        // The using declaration disposes the client when Upload returns, which comes after the
        // file stream's own disposal.
        using var client = new SftpClient(new ConnectionInfo("sftp.upload.example",
            "upload-user",
            authenticationMethods: [new PasswordAuthenticationMethod("upload-user", "")]));

        _logger.LogInformation("Connecting to SFTP server");
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // When the 10-second token cancels, an OperationCanceledException is mapped to
            // FtpFailed, as an SSH error is; any other connection exception is taken as
            // NO_INTERNET.
            await client.ConnectAsync(cts.Token);
        } catch (OperationCanceledException)
        {
            _logger.LogError("Connection timed out!");
            return FtpUploadStatus.FtpFailed;
        }
        catch (Renci.SshNet.Common.SshException ex)
        {
            _logger.LogError("Could not connect to SFTP server: {Message}", ex.Message);
            return FtpUploadStatus.FtpFailed;
        }
        catch (Exception ex)
        {
            _logger.LogError("Could not connect to SFTP server: {Message}", ex.Message);
            return FtpUploadStatus.NO_INTERNET;
        }
        _logger.LogInformation("Connected to SFTP server");

        // FileShare.ReadWrite lets the file open even while another handle still has it open for
        // writing.
        var fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        try
        {
            _logger.LogInformation("Uploading {File} to server", Path.GetFileName(filepath));
            try
            {
                // The file keeps its name and goes under the DorriRo/Windows remote folder whatever
                // the platform.
                client.UploadFile(fileStream, $"DorriRo/Windows/{Path.GetFileName(filepath)}");
            }
            catch (Exception ex)
            {
                _logger.LogError("SFTP upload failed: {Message}", ex.Message);
                // An upload exception of any type reports NO_INTERNET, and the finally block still
                // disposes the stream.
                return FtpUploadStatus.NO_INTERNET;
            }
        }
        finally
        {
            await fileStream.DisposeAsync();
        }
        return FtpUploadStatus.SUCCESS;
    }
}
