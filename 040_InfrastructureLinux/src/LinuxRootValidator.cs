using System.Diagnostics;
using Infrastructure.Abstractions;

namespace Infrastructure.Linux;

internal sealed class LinuxRootValidator : IAdminAccessValidator
{
    public async Task<bool> IsAdmin()
    {
        var process = Process.Start(new ProcessStartInfo("/usr/bin/whoami")
        {
            RedirectStandardOutput = true
        });
        if (process is null) return false;
        // Waits at most 100 ms; if the process has not exited by then, reading ExitCode throws.
        process.WaitForExit(100);
        if (process.ExitCode != 0) return false;
        var output = await process.StandardOutput.ReadToEndAsync();
        // whoami ends its output with a newline, which must be trimmed before comparing.
        return output.TrimEnd() == "root";
    }
}
