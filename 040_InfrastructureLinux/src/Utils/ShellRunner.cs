/*
 * Runs an executable with optional arguments and returns its full standard output once it exits;
 * output is read to the end before waiting, so a full pipe cannot stall the child.
 */
using System.Diagnostics;

namespace Infrastructure.Linux.Utils;

public sealed class ShellRunner
{
    public async Task<string> RunAsync(
        string command,
        string? args = null)
    {
        var psi = new ProcessStartInfo
        {
            FileName = command,
            Arguments = args,
            RedirectStandardOutput = true,
         };

        using var process = new Process{ StartInfo = psi};

        process.Start();

        var output = await process.StandardOutput.ReadToEndAsync();

        await process.WaitForExitAsync();

        return output;


    }
    
}
