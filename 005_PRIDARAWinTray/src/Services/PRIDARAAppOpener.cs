/*
 * Launches the agent UI executable from its fixed install folder under Program Files, or shows a
 * message box when that file is absent.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;

namespace PRIDARA.WinTray.Services;

class PRIDARAAppOpener
{
    private readonly ILogger<PRIDARAAppOpener> _logger;

    public PRIDARAAppOpener(ILogger<PRIDARAAppOpener> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Called from the click handler of the hunt notification in Toaster.
    /// </summary>
    internal void Exceute()
    {
        _logger.LogDebug("Opening DorriRo Agent application");
        
        var path = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "DRATAVO", "DorriRo", "DRATAVO DorriRo Windows Agent", "UI", "PRIDARA.WinUI.exe");
        
        if (!Path.Exists(path))
        {
            MessageBox.Show("File " + path + " not found!", "DRATAVO DorriRo Windows Agent");
            return;
        }
    
        // Disposing the Process object after Start only releases its handle; the launched UI keeps
        // running.
        using var process = new Process();
        process.StartInfo = new ProcessStartInfo
        {
            FileName = path,
            RedirectStandardOutput = false,
            RedirectStandardError = false
        };
        process.Start();
    }
}
