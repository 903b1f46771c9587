using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Application.Abstractions;
using Domain.ValueObjects;
using Infrastructure.Linux.Utils;

namespace Infrastructure.Linux;

public sealed partial class LinuxMemoryApi : IExternalApi<MemoryInfo>
{
    private readonly ShellRunner _shell;

    /// <summary>
    /// Initializes a new instance of the <see cref="LinuxMemoryApi"/> class.
    /// </summary>
    /// <param name="shell">The shell runner.</param>
    public LinuxMemoryApi(ShellRunner shell)
    {
        _shell = shell;
    }

    /// <summary>
    /// Yields at most one item, and none when the output of free cannot be parsed.
    /// </summary>
    public async IAsyncEnumerable<MemoryInfo> Fetch()
    {
        var memString = await _shell.RunAsync("free");
        var memory = ParseFreeCommandOut(memString);
        if (memory != null)
            yield return memory;
    }

    /// <summary>
    /// Parses the output of the `free` command to get the memory information.
    /// </summary>
    /// <param name="output">The output of the `free` command.</param>
    /// <returns>The memory information.</returns>
    private static MemoryInfo? ParseFreeCommandOut(string output)
    {
        // output:
        //                total        used        free      shared  buff/cache   available
        //  Mem:    31905292     10391480     19659272        6776     6312992    21030764
        var match = FreeOutRegex().Match(output);
        // Returning null makes Fetch yield nothing instead of throwing on unexpected output.
        if (!match.Success || match.Groups.Count < 3)
            return null;
        // Values are in the units free prints, kibibytes by default, so the sample row gives
        // 31905292 total and 21030764 available.
        var total = long.Parse(match.Groups[1].Value);
        var free = long.Parse(match.Groups[2].Value);
        return new MemoryInfo(total, free);
    }

    /// <summary>
    /// Group 1 is the total column and group 2 the sixth, available, column of the Mem row;
    /// Multiline lets ^ match that row after the header line.
    /// </summary>
    [GeneratedRegex(@"^Mem:\s+(\d+)\s+\d+\s+\d+\s+\d+\s+\d+\s+(\d+)", RegexOptions.Multiline | RegexOptions.Compiled)]
    private static partial Regex FreeOutRegex();
}
