using System.Configuration;
using Prism.Events;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;
using Xunit;

namespace Backend.Tests.AdminUtility;

// Agent service settings page (115): the port is read from the agent service's config file, edited on the
// page and written back by the mutable configuration. The Windows service is faked at its monitor: it
// reports itself installed with its executable in a temporary folder.
[Collection(nameof(FeatureToggles))]
public sealed class FrameworkServiceSettingsTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("admin-agent-").FullName;
    private readonly string configPath;

    public FrameworkServiceSettingsTests()
    {
        configPath = Path.Combine(folder, "AgentService.exe.config");
        File.WriteAllText(configPath, """
            <configuration>
              <appSettings>
                <add key="port" value="8443" />
                <add key="certificateThumbprint" value="0A1B2C3D4E5F" />
              </appSettings>
            </configuration>
            """);
        FeatureToggles.Toggles = new[] { new FeatureToggleConfigElement { Id = "AgentService", IsEnabled = true } };
    }

    public void Dispose()
    {
        FeatureToggles.Toggles = null;
        Directory.Delete(folder, true);
    }

    private (AgentServiceSettingsViewModel Page, MutableAgentServiceConfig Mutable, LiveAgentServiceConfig Live) OpenPage(bool installed = true)
    {
        var monitor = FakeOf.Create<IAgentServiceMonitor>(
            ("get_IsInstalled", (_, _) => installed),
            ("get_ServiceExePath", (_, _) => Path.Combine(folder, "AgentService.exe")));
        var live = new LiveAgentServiceConfig(monitor);
        var mutable = new MutableAgentServiceConfig(monitor, live);
        var page = new AgentServiceSettingsViewModel(new EventAggregator(), null, null, monitor, null, mutable, live);
        return (page, mutable, live);
    }

    private string SavedPort()
    {
        var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
        return config.AppSettings.Settings["port"].Value;
    }

    [Fact]
    public void ThePortIsReadFromTheServiceConfigAndAnEditedPortIsSavedToIt()
    {
        var (page, mutable, live) = OpenPage();
        Assert.Equal("8443", page.AgentServicePort);
        Assert.Equal("0A1B2C3D4E5F", live.CertificateThumbprint);

        page.AgentServicePort = "9443";
        Assert.True(page.ApplyChanges());
        Assert.True(mutable.IsDirty);
        mutable.Save();

        Assert.Equal("9443", SavedPort());
        Assert.Equal(9443, live.Port);
        Assert.False(mutable.IsDirty);
    }

    [Theory]
    [InlineData("70000")]
    [InlineData("0")]
    [InlineData("port")]
    [InlineData("")]
    public void AnInvalidPortIsRejectedAndNotWritten(string port)
    {
        var (page, mutable, _) = OpenPage();

        page.AgentServicePort = port;

        Assert.False(page.IsValid);
        Assert.False(page.ApplyChanges());
        Assert.False(mutable.IsDirty);
        mutable.Save();
        Assert.Equal("8443", SavedPort());
    }

    [Fact]
    public void ThePortIsNotRequiredWhileTheAgentServiceIsNotInstalled()
    {
        var (page, _, _) = OpenPage(installed: false);

        page.AgentServicePort = "";

        Assert.True(page.IsValid);
        Assert.True(page.ApplyChanges());
    }
}
