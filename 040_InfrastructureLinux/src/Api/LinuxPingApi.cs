using Application.Abstractions;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Infrastructure.Linux.Api;

public sealed partial class LinuxPingApi : IPingApi
{
    /// <summary>
    /// Gets the ping data as a tuple consisting of the average response time and a detailed string from the ping output.
    /// </summary>
    /// <param name="destination">The target IP address or hostname to ping.</param>
    /// <param name="count">The number of echo requests to send.</param>
    /// <returns>A tuple where Item1 is the average speed in ms and Item2 is the complete ping output string.</returns>
    public (long averageResponseTimeMs, string pingOutputString) GetPingData(string destination, int count)
    {
        // Create a new process start info (Linux)
        var psi = new ProcessStartInfo
        {
            FileName = "ping",
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        // ArgumentList passes each value as its own argument, so the destination is not split or
        // shell-interpreted.
        psi.ArgumentList.Add("-c");
        psi.ArgumentList.Add(count.ToString(CultureInfo.InvariantCulture));
        // A null destination becomes an empty argument, leaving ping to fail and the parse to
        // return 0.
        psi.ArgumentList.Add(destination ?? string.Empty);

        // Start the process
        using var proc = new Process { StartInfo = psi };
        proc.Start();

        // Read and process the output line by line
        var pingOutputString = new StringBuilder();
        string? line;
        while ((line = proc.StandardOutput.ReadLine()) != null)
        {
            // Lines are joined with an HTML line break, with none before the first line.
            if(pingOutputString.Length > 0)
                pingOutputString.Append("<br>");
            pingOutputString.Append(line);
        }

        // Output is drained fully before waiting, so a full stdout pipe cannot block the exit.
        proc.WaitForExit();
        return (ParseAvgSpeed(pingOutputString.ToString()), pingOutputString.ToString());
    }

    private static long ParseAvgSpeed(string output)
    {
        var match = AvgSpeedRegex().Match(output);
        // No summary line (for example an unreachable host) yields an average of 0.
        if (!match.Success)
            return 0;

        // Parsed with the invariant culture, so the dotted value reads the same under any locale.
        var avgSpeedMs = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
        return (long) Math.Round(avgSpeedMs);
    }

    /// <summary>
    /// Takes the second field of "rtt min/avg/max/mdev = 10.1/12.6/15.0/1.2 ms", giving 12.6,
    /// rounded to 13.
    /// </summary>
    [GeneratedRegex(@"rtt\s+[\w/]+\s*=\s*[\d\.]+/([\d\.]+)/", RegexOptions.IgnoreCase)]
    private static partial Regex AvgSpeedRegex();
}
