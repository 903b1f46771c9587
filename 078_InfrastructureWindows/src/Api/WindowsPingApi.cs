/*
 * Runs the system ping.exe against a destination with a packet count and reads its whole standard
 * output. It returns the rounded average round-trip time along with the output lines joined by
 * <br>. The call blocks until the process exits.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Application.Abstractions;

namespace Infrastructure.Windows.Api;

public sealed partial class WindowsPingApi : IPingApi
{
	public (long averageResponseTimeMs, string pingOutputString) GetPingData(string destination, int count)
	{
		var procStartInfo = new ProcessStartInfo
		{
			FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "ping.exe"),
			RedirectStandardOutput = true,
			UseShellExecute = false,
			CreateNoWindow = true
		};
		procStartInfo.ArgumentList.Add(destination ?? string.Empty);
		procStartInfo.ArgumentList.Add("-n");
		procStartInfo.ArgumentList.Add(count.ToString(CultureInfo.InvariantCulture));
		using var process = new Process
		{
			StartInfo = procStartInfo
		};
		process.Start();
		var sb = new StringBuilder();
		string? line;
		// Reading the output to its end before WaitForExit keeps the redirected pipe from filling
		// and stalling the process.
		while ((line = process.StandardOutput.ReadLine()) != null)
		{
			if (sb.Length > 0)
			{
				sb.Append("<br>");
			}

			sb.Append(line);
		}
		process.WaitForExit();
		return (ParseAvgSpeed(sb.ToString()), sb.ToString());
	}

	private static long ParseAvgSpeed(string output)
	{
		var match = AvgSpeedRegex().Match(output);
		// For text containing Average = 23ms the result is 23, and output without that pattern
		// yields 0.
		if (match.Success)
		{
			return (long)Math.Round(double.Parse(match.Groups[1].Value));
		}

		return 0;
	}

	[GeneratedRegex(@"Average\s*=\s*(\d+)ms", RegexOptions.IgnoreCase, "en-US")]
	private static partial Regex AvgSpeedRegex();
}
