using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Backend.Tests.Hosting
{
    // Runs the console host (052) as README starts it, with its own configuration beside it. The
    // start then waits on the system database (the master key read retried by DatabaseSafeGuard),
    // which can't be had here, so the test stops the process once the start is logged.
    public sealed class ConsoleProgramTests
    {
        [Fact]
        public async Task The_console_program_starts_and_logs_its_start()
        {
            var program = Path.Combine(AppContext.BaseDirectory, "Dratavo.DorriRo.Hosting.Console.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{program}\"")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                UseShellExecute = false
            };

            using var process = Process.Start(start);
            try
            {
                var output = new System.Text.StringBuilder();
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (!output.ToString().Contains("Starting service hosting") && DateTime.UtcNow < deadline)
                {
                    var line = await process.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(60));
                    if (line == null)
                    {
                        break;
                    }

                    output.AppendLine(line);
                }

                Assert.Contains("ValraNix Version:", output.ToString());
                Assert.Contains("Starting service hosting", output.ToString());
            }
            finally
            {
                process.Kill(true);
                process.WaitForExit();
            }
        }
    }
}
