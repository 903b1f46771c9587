using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.Session.Model;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Reports;
using Dratavo.DorriRo.Service.Contracts.Reports;
using Dratavo.DorriRo.Service.Reports.RestApi;
using Host = Dratavo.DorriRo.Framework.SelfHost.Host;
using StartupBase = Dratavo.DorriRo.Framework.SelfHost.StartupBase;

namespace Backend.Tests.Reports;

/// <summary>
/// The reports service (110) started by the Host in a test server, with the data providers
/// (report and schedule services) faked in memory. Access is granted as <see cref="Admin"/> and
/// <see cref="Features"/> say.
/// </summary>
public sealed class ReportsServiceFixture : IDisposable
{
    private readonly TestServerHost _web = new();

    public ReportsServiceFixture()
    {
        var container = _web.Container;
        // Every signed-in user has a valid session.
        container.RegisterInstance(FakeOf.Create<ISessionService>(("GetSession", (_, _) => Task.FromResult(FakeOf.Create<IXSightSession>(("IsValid", (_, _) => true))))));
        container.RegisterInstance(FakeOf.Create<IAccessControlService>(
            ("IsUserSystemAdmin", (_, _) => Task.FromResult(Admin)),
            ("IsUserAllowed", (_, _) => Task.FromResult(true)),
            ("IsUserAllowedFeature", (_, args) => Task.FromResult(((IEnumerable<string>)args[3]).Any(Features.Contains)))));
        container.RegisterInstance<IReportsService>(Reports);
        container.RegisterInstance<IReportsScheduleService>(Schedules);
        container.RegisterInstance<ITimeZoneService>(TimeZones);

        Host = _web.Start(null, new StartupBase[] { new Startup() });
        Host.Services[Startup.ServiceName].StartService(container);
        Client = _web.Server.CreateClient();
    }

    public Host Host { get; }

    public HttpClient Client { get; }

    public bool Admin { get; set; } = true;

    public HashSet<string> Features { get; } = new();

    public FakeReportStore Reports { get; } = new();

    public FakeScheduleStore Schedules { get; } = new();

    public ITimeZoneService TimeZones { get; set; } = FakeOf.Create<ITimeZoneService>();

    public HttpRequestMessage Request(HttpMethod method, string uri, Guid user, HttpContent content = null)
    {
        var request = new HttpRequestMessage(method, "/dorriro/reports/" + uri) { Content = content };
        var token = _web.Tokens.GenerateHelpDeskToken(new ClaimsIdentity(new[] { new Claim("UserId", user.ToString()) }), 600);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return request;
    }

    public void Dispose()
    {
        _web.Dispose();
    }
}
