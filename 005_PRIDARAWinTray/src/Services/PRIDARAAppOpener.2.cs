/*
 * Launches a UI executable from a fixed path under the Program Files folder, or shows a blocking
 * message box naming the path when the file is missing.
 */
using Microsoft.Extensions.Logging;

namespace PRIDARA.WinTray.Services;

class PRIDARAAppOpener
{
    private readonly ILogger<PRIDARAAppOpener> _logger;

    public PRIDARAAppOpener(
        ILogger<PRIDARAAppOpener> logger
    )
    {
        _logger = logger;
    }

    internal void Exceute()
    {
        _logger.LogDebug("Opening DorriRo Agent application");
        string path = string.Empty;
        path = Path.Join([
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            "DRATAVO",
            "DorriRo",
            "DRATAVO DorriRo Windows Agent",
            "UI",
            "PRIDARA.WinUI.exe"
        ]);

        var fileExists = Path.Exists(path);

        // The missing-file case ends here without throwing, so callers cannot tell it apart from a
        // successful launch.
        if (!fileExists)
        {
            System.Windows.Forms.MessageBox.Show(
                "File " + path + " not found!",
                "DRATAVO DorriRo Windows Agent",
                System.Windows.Forms.MessageBoxButtons.OK
            );
            return;
        }

        // Disposing the Process object when the method returns only releases the handle; the
        // started application keeps running.
        using var proc = new System.Diagnostics.Process()
        {
            StartInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = path,
                RedirectStandardOutput = false,
                RedirectStandardError = false
            }
        };

        proc.Start();
    }
}
