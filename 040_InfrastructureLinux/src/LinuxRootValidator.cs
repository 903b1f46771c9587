/*
 * Reports whether the current process runs as root by running whoami and comparing its trimmed
 * output.
 */
using System.Diagnostics;
using Infrastructure.Abstractions;

namespace Infrastructure.Linux;

internal sealed class LinuxRootValidator : IAdminAccessValidator
{
    public async Task<bool> IsAdmin()
    {
        using var process = Process.Start(new ProcessStartInfo("/usr/bin/whoami")
        {
            RedirectStandardOutput = true
        });
        // Treats a failed process start as not admin.
        if (process is null) return false;
        // Waits until the process has exited, since reading ExitCode before then throws.
        await process.WaitForExitAsync();
        if (process.ExitCode != 0) return false;
        var output = await process.StandardOutput.ReadToEndAsync();
        // TrimEnd drops the trailing newline whoami prints.
        return output.TrimEnd() == "root";
    }
}
