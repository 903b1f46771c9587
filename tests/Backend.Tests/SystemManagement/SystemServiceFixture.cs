using System.Security.Claims;
using System.Security.Cryptography;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using FluentScheduler;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using Host = Dratavo.DorriRo.Framework.SelfHost.Host;
using StartupBase = Dratavo.DorriRo.Framework.SelfHost.StartupBase;

namespace Backend.Tests.SystemManagement;

/// <summary>
/// The system service started by the Host as the program starts it, in a test server, with the
/// registrations the program's bootstrapper makes and fakes for the databases. The licence has no
/// dates, so it is inactive. The "services" entry of App.config puts this host's id and the
/// service's end point "dorriro/system".
/// </summary>
public sealed class SystemServiceFixture : IDisposable
{
    public static readonly Guid ThisHost = Guid.Parse("5b0a3f3e-6c1d-4f5e-9a51-3c4e2f1d7a10");

    public const string LogName = "systemTestLog";

    private readonly TestServerHost _web = new();

    private string _logRepository;

    private string _logFile;

    public SystemServiceFixture()
    {
        HostData.Rows.Add(new HostData { HostPublicId = Guid.NewGuid(), Host = "other.example", Port = 443, Path = "/dorriro", Transport = "https", Status = 1, LastPingDate = DateTime.UtcNow });
        HostData.Rows[0].Id = 7;
        WriteLog();

        var systemSettings = FakeOf.Create<IConfigurationProvider>(("ReadConfiguration", (method, _) =>
            method.ReturnType == typeof(ValraNixUriParts) ? new ValraNixUriParts { Path = "/dorriro" } : Activator.CreateInstance(method.ReturnType)));
        var hostConfig = new HostConfig { ActiveTimeoutInSeconds = 300, PingIntervalInSeconds = 60, HostStoppedMessageTimeoutInSeconds = 1 };

        var container = _web.Container;
        container.RegisterInstance(FakeOf.Create<ISessionService>());
        container.RegisterInstance(FakeOf.Create<IAccessControlService>());
        container.RegisterInstance<IHostDataProviderEx>(HostData);
        container.RegisterInstance(hostConfig);
        container.RegisterInstance("System", systemSettings);
        container.RegisterInstance<IReadOnlyHostProvider>(new ReadOnlyHostProvider(HostData, _web.ConfigurationManager, hostConfig, systemSettings));

        Host = _web.Start(new Startup(), Array.Empty<StartupBase>());
        Host.Services[Startup.ServiceName].StartService(container);

        Client = _web.Server.CreateClient();
        AdminToken = _web.Tokens.GenerateHelpDeskToken(new ClaimsIdentity(new[] { new Claim("SystemAdmin", "true") }), 600);
    }

    public FakeHostData HostData { get; } = new FakeHostData();

    public Host Host { get; }

    public HttpClient Client { get; }

    public string AdminToken { get; }

    public TokenGenerator Tokens => _web.Tokens;

    public string LogFile => _logFile;

    public HttpRequestMessage AdminRequest(HttpMethod method, string uri)
    {
        var request = new HttpRequestMessage(method, uri);
        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", AdminToken);
        return request;
    }

    public void Dispose()
    {
        JobManager.Stop();
        _web.Dispose();
        LogManager.GetRepository(_logRepository).Shutdown();
        File.Delete(_logFile);
    }

    /// <summary>
    /// A log4net file log with a CSV header, as the log reader expects.
    /// </summary>
    private void WriteLog()
    {
        var repository = LogManager.CreateRepository(nameof(SystemServiceFixture) + Guid.NewGuid());
        _logRepository = repository.Name;
        _logFile = Path.Combine(Path.GetTempPath(), LogName + Guid.NewGuid() + ".csv");
        var appender = new FileAppender
        {
            Name = LogName,
            File = _logFile,
            Layout = new PatternLayout("%level,%message%newline") { Header = "Level,Message" + Environment.NewLine },
        };
        appender.ActivateOptions();
        BasicConfigurator.Configure(repository, appender);

        var log = LogManager.GetLogger(repository.Name, "system");
        log.Info("started");
        log.Error("failed");
        log.Info("stopped");
    }
}
