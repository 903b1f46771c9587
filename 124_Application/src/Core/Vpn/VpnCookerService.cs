/*
 * Uploads stored VPN statistics files from a folder under the shared application-data directory.
 * Each file is size-checked, decrypted, sent to the server as a device-mux VPN message, and then
 * deleted. InitiateCook runs one pass at a time through a one-slot semaphore, so overlapping
 * scheduled runs cannot handle the same files at once. A pass stops early when the backlog cap is
 * reached or when the server gives no response, and any files left over wait for the next pass.
 */
using Application.Core.Comm;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Core.Options.ServerConfigs;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Application.Abstractions;

namespace Application.Core.Vpn;

public sealed class VpnCookerService(
    ICommManagerService comm,
    ILogger<VpnCookerService> logger,
    IOptionsMonitor<VpnConfig> vpnOptionsMonitor,
    ICryptographerApi cryptographerApi)
{
    /// <summary>
    /// A single slot means a second caller waits until the running pass releases it.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    private static string VpnDataPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "DRATAVO",
        "VPNStats");


    public async Task InitiateCook()
    {
        await _semaphore.WaitAsync();
        try
        {
            await _InitiateCook();
        }
        finally
        {
            // Released in finally so that a pass that throws does not block every later cook.
            _semaphore.Release();
        }
    }


    private async Task _InitiateCook()
    {
        string dataPath = VpnDataPath;
        // With no folder there is nothing to send, so the pass ends quietly.
        if (!Directory.Exists(dataPath))
        {
            return;
        }
        string[] fileNames = Directory.GetFiles(dataPath);
        var count = 0;
        foreach (var fileName in fileNames)
        {
            // The cap is the smallest VpnBacklogPerSession across all configured entries, reread
            // on each iteration. For example, values 5 and 3 stop the pass after 3 sent files, and
            // a cap of 0 stops it before the first file.
            if (count == vpnOptionsMonitor.CurrentValue.VpnConfigData.Min(it => it.VpnBacklogPerSession))
            {
                logger.LogDebug("Max limit reached, wait for the next cook");
                break;
            }

            if (IsLargeFile(fileName))
            {
                logger.LogWarning("{File} is larger than expected, max size limit is 10 MB", fileName);
                // Oversized files are removed without being sent, so they do not block later
                // passes.
                SafeDelete(fileName);
                continue;
            }
            string text = await GetDecryptedText(fileName);
            if (string.IsNullOrEmpty(text))
            {
                logger.LogWarning("Unable to decrypt file: {File}", fileName);
                // A file that cannot be turned into text is deleted rather than retried.
                SafeDelete(fileName);
                continue;
            }
            logger.LogDebug("Encrypted Text: {Text}", text);
            var response = await comm.SendVpnMessage(new DeviceMuxMessage()
            {
                MessageType = DeviceMuxMessageKind.VPN_MSG,
                Payload = new DeviceMuxPayload(text)
            });
            if (response is null)
            {
                logger.LogError("Server didn't send any response, waiting for the next cook");
                // The current file is not deleted here, so it is sent again in a later pass.
                break;
            }
            // Deleted only after the server replied, so count tracks files actually delivered.
            SafeDelete(fileName);
            count++;
        }
    }

    private bool IsLargeFile(string fileName)
    {
        try
        {
            FileInfo fi = new FileInfo(fileName);
            //10 MB
            if (fi.Length > 10000000)
            {
                return true;
            }
        }
        catch (Exception e)
        {
            logger.LogError("Unable to get file info for {File}: {Error}", fileName, e.Message);
            // A file whose size cannot be read is reported as large, which makes the caller delete
            // it.
            return true;
        }
        return false;
    }

    private async Task<string> GetDecryptedText(string fileName)
    {
        var data = await File.ReadAllBytesAsync(fileName);
        var decryptedData = cryptographerApi.GetDecryptedBytes(data);
        // An empty decryption result becomes empty text, which the caller treats as a decrypt
        // failure.
        if (decryptedData.Length == 0)
        {
            return string.Empty;
        }
        try
        {
            return System.Text.Encoding.UTF8.GetString(decryptedData);
        }
        catch (Exception e)
        {
            logger.LogError("Failed to convert bytes to UTF8 string: {Error}", e.Message);
            return string.Empty;
        }
    }

    private void SafeDelete(string fileName)
    {
        try
        {
            File.Delete(fileName);
        }
        catch (Exception e)
        {
            logger.LogError("Failed to delete {filename}: {Error}", fileName, e.Message);
        }
    }
}
