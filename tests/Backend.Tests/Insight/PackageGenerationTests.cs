using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dratavo.DorriRo.Service.Insight.PcgGenerator.Server.Core;
using Dratavo.PackageStudio.Model;
using Unity;
using Xunit;

namespace Backend.Tests.Insight;

public class PackageGenerationTests
{
    private static EngineWrapper CreateEngine()
    {
        var container = new UnityContainer();
        Dratavo.DorriRo.Service.Insight.PcgGenerator.Server.DependencyInjection.ConfigureServices(container);
        return container.Resolve<EngineWrapper>();
    }

    private static DataWrapper Data(params (string Name, byte[] Content)[] binaries) => new()
    {
        AddressesList = "127.0.0.1:5494",
        Binaries = binaries.ToDictionary(b => b.Name, b => b.Content),
        PackageName = "DorriRo Agent",
        Version = "2.1",
        CertData = new[] { "CERT1" },
        ProxyConfig = string.Empty,
    };

    private static string Text(PackagePart part)
    {
        using var reader = new StreamReader(part.GetReadStream(), Encoding.UTF8);
        return reader.ReadToEnd();
    }

    [Fact]
    public void AndroidPackage_CarriesTheApkAndTheServerAddressScript()
    {
        var apk = new byte[] { 1, 2, 3, 4 };

        using var package = new Package(new MemoryStream(CreateEngine().CreateAndroidPackage(Data(("agent.apk", apk)))));

        Assert.Equal(("DorriRo Agent", "2.1", PackagePlatformType.Android), (package.Metadata.PackageName, package.Metadata.Version, package.Metadata.PlatformType));
        var parts = package.Parts.ToArray();
        Assert.Equal("agent.apk", parts[0].Name);
        var preInstall = parts.Single(p => p.Name == "preinstall.cmd");
        Assert.Contains("writeprivateprofstring Dorriro serveraddresses 127.0.0.1:5494", Text(preInstall));
        Assert.Contains("rootcert1 CERT1", Text(preInstall));
    }

    [Fact]
    public void WindowsPackage_InstallsAndUninstallsTheAgentItCarries()
    {
        using var package = new Package(new MemoryStream(CreateEngine().CreateWindowsPackage(Data(("DorriRoWindowsAgent.exe", new byte[] { 9 })))));

        Assert.Equal(PackagePlatformType.WindowsDesktop, package.Metadata.PlatformType);
        var parts = package.Parts.ToArray();
        Assert.Contains("DorriRoWindowsAgent.exe\" /q /a /install", Text(parts.Single(p => p.Name == "postinstall.cmd")));
        Assert.Contains("DorriRoWindowsAgent.exe\" /q /a /uninstall", Text(parts.Single(p => p.Name == "preuninstall.cmd")));
    }
}
