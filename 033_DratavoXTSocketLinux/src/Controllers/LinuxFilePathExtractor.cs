/*
 * Gives a process's executable path from its main module, or null when there is none or reading it
 * throws.
 */
using System.Diagnostics;
using Dratavo.XTSocket.Common.Interfaces;

namespace Dratavo.XTSocket.Linux.Controllers;

public class LinuxFilePathExtractor : IFilePathExtractor
{
    public string? GetProcessPath(Process process)
    {
        try
        {
            return process.MainModule?.FileName;
        }
        catch
        {
            return null;
        }
    }
}
