using System.Configuration;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using Xunit;

namespace Backend.Tests.AdminUtility;

// The admin utility's command line (115 CliHelper, called by 069's App with the program's arguments): every
// command ends the process with its exit code, so each run is a child process. The child is this test
// assembly started with itself as startup hook (FrameworkCliStartupHook below): the hook points the
// utility's configuration at a temporary file and hands the arguments to CliHelper.
public sealed class FrameworkCliTests : IDisposable
{
    private readonly string configPath = Path.Combine(Path.GetTempPath(), $"admin-cli-{Guid.NewGuid():N}.config");

    public FrameworkCliTests()
    {
        File.WriteAllText(configPath, """
            <configuration>
              <connectionStrings>
                <add name="SystemDatabaseConnection" connectionString="Server=127.0.0.1;Database=System;Integrated Security=true" />
              </connectionStrings>
            </configuration>
            """);
    }

    public void Dispose() => File.Delete(configPath);

    private int RunCli(params string[] args)
    {
        var assembly = typeof(FrameworkCliTests).Assembly.Location;
        var folder = Path.GetDirectoryName(assembly);
        var name = Path.GetFileNameWithoutExtension(assembly);
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        foreach (var arg in new[] { "exec", "--runtimeconfig", Path.Combine(folder, name + ".runtimeconfig.json"), "--depsfile", Path.Combine(folder, name + ".deps.json"), assembly })
        {
            start.ArgumentList.Add(arg);
        }

        start.Environment["DOTNET_STARTUP_HOOKS"] = assembly;
        start.Environment[FrameworkCliStartupHook.ArgumentsVariable] = string.Join('\n', args);
        start.Environment[FrameworkCliStartupHook.ConfigVariable] = configPath;
        using var process = Process.Start(start);
        process.StandardOutput.ReadToEnd();
        process.StandardError.ReadToEnd();
        Assert.True(process.WaitForExit(60000));
        return process.ExitCode;
    }

    private string SavedConnectionString(string name)
    {
        var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
        return config.ConnectionStrings.ConnectionStrings[name]?.ConnectionString;
    }

    [Fact]
    public void ConnStringsCommandWritesTheGivenConnectionStringsToTheUtilitysConfig()
    {
        var connectionStrings = new Dictionary<string, string>
        {
            { "SystemDatabaseConnection", "Server=db.example.test;Database=System;User ID=dorriro;Password=secret" },
            { "MobiControlDb", "Server=mc.example.test;Database=MobiControlDB;Integrated Security=true" }
        };
        var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(connectionStrings)));

        Assert.Equal(0, RunCli("-connStrings", encoded));

        Assert.Equal(connectionStrings["SystemDatabaseConnection"], SavedConnectionString("SystemDatabaseConnection"));
        Assert.Equal(connectionStrings["MobiControlDb"], SavedConnectionString("MobiControlDb"));
    }

    [Theory]
    [InlineData("-connStrings", "not base64!")]
    [InlineData("-noSuchCommand")]
    public void AMalformedCommandFailsAndLeavesTheConfigAlone(params string[] args)
    {
        Assert.NotEqual(0, RunCli(args));

        Assert.Equal("Server=127.0.0.1;Database=System;Integrated Security=true", SavedConnectionString("SystemDatabaseConnection"));
    }

    [Theory]
    [InlineData("-refreshRcCert")]
    [InlineData("-cfgSI", "update")]
    [InlineData("-cfgSI", "remove")]
    public void ACommandWhoseWorkFailsExitsWithAnError(params string[] args)
    {
        // Without connection strings the command's work fails before it reaches a database.
        File.WriteAllText(configPath, "<configuration />");

        Assert.NotEqual(0, RunCli(args));
    }
}
