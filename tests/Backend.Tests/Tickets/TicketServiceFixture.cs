using System.Net.Http;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Unity;
using Xunit;
using Unity.Microsoft.DependencyInjection;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.AccessControl.Providers;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Contracts.UserInfo;
using Dratavo.DorriRo.Service.Ticket.RestApi;
using Dratavo.DorriRo.Service.Ticket.RestApi.Authorization;
using Dratavo.DorriRo.Service.Ticket.RestApi.Controllers;
using Dratavo.DorriRo.Service.Ticket.RestApi.Filters;
using Dratavo.DorriRo.Service.Ticket.RestApi.Providers;
using Dratavo.DorriRo.Service.Ticket.RestApi.Services;
using Dratavo.DorriRo.Service.UserInfo.RestApi.Providers;
using Backend.Tests.RestApi;

namespace Backend.Tests.Tickets;

/// <summary>
/// The ticket service's controllers in a test server, with the registrations of AddTicketService and fakes for the
/// ticket database's providers, the device server and the other services. Every call to a fake is recorded.
/// </summary>
public sealed class TicketServiceFixture : IAsyncLifetime
{
    public readonly List<(string Method, object[] Args)> Calls = [];

    public readonly List<(string Name, object Content)> Published = [];

    public readonly Dictionary<string, Func<object[], object>> Answers = [];

    private IHost _host;

    public HttpClient Client { get; private set; }

    private T Fake<T>() where T : class
    {
        var handlers = typeof(T).GetInterfaces().Append(typeof(T)).SelectMany(type => type.GetMethods()).Select(m => m.Name).Distinct()
            .Select(name => (name, (Func<MethodInfo, object[], object>)((method, args) =>
            {
                lock (Calls)
                {
                    Calls.Add((name, args));
                }

                if (Answers.TryGetValue(name, out var answer))
                {
                    var value = answer(args);
                    var type = method.ReturnType;
                    return type == typeof(Task) ? Task.CompletedTask : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>)
                        ? typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, [value])
                        : value;
                }

                return Default(method.ReturnType);
            }))).ToArray();
        return FakeOf.Create<T>(handlers);
    }

    private static object Default(Type type)
    {
        if (type == typeof(Task))
        {
            return Task.CompletedTask;
        }

        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var result = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result).Invoke(null, [result.IsValueType ? Activator.CreateInstance(result) : null]);
        }

        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }

    public async Task InitializeAsync()
    {
        var queue = FakeOf.Create<IMessengerQueue>(("Publish", (_, args) => { lock (Published) { Published.Add(((string)args[0], args[1])); } return null; }));
        var connection = FakeOf.Create<IConnection>();
        Answers["CreateQueue"] = _ => queue;
        Answers["PublishAsync"] = args => { lock (Published) { Published.Add(((string)args[0], args[1])); } return null; };
        Answers["get_Connection"] = _ => connection;
        Answers["IsUserAllowed"] = _ => true;
        Answers["IsUserAllowedFeature"] = _ => true;
        Answers["IsUserSystemAdmin"] = _ => true;
        Answers["HasPermission"] = _ => true;
        Answers["HasPermissionToDevice"] = _ => true;

        var container = new UnityContainer();
        container.AddTicketService();
        container.RegisterInstance<ITicketsService>(new FakeTicketsService((name, args, _) =>
        {
            lock (Calls)
            {
                Calls.Add((name, args));
            }

            return Answers.TryGetValue(name, out var answer) ? answer(args) : null;
        }));
        container.RegisterInstance(Fake<ITicketProvider>());
        container.RegisterInstance(Fake<ITicketWatcherProvider>());
        container.RegisterInstance(Fake<ITicketDeviceProvider>());
        container.RegisterInstance(Fake<ITicketActivityProvider>());
        container.RegisterInstance(Fake<IAttachmentProvider>());
        container.RegisterInstance(Fake<IServiceClientFactory>());
        container.RegisterInstance(Fake<ITokenGenerator>());
        container.RegisterInstance(Fake<IMessenger>());
        container.RegisterInstance(Fake<IMobiControlClientProvider>());
        container.RegisterInstance(FakeOf.Create<IConfigurationProvider>(("ReadConfiguration", (method, _) => Activator.CreateInstance(method.ReturnType))));
        container.RegisterInstance(Fake<IUserInfoService>());
        container.RegisterInstance(Fake<ISecurityProvider<TicketModel>>());
        container.RegisterInstance(Fake<IUserInfoProvider>());
        container.RegisterInstance(Fake<IAccessControlService>());
        container.RegisterInstance(Fake<ISessionService>());
        container.RegisterInstance(Fake<IParticipantAnonymizationService>());
        container.RegisterInstance(Fake<IMCPermissionService>());
        container.RegisterInstance(Fake<Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface.ISnapshotDataProvider>());
        container.RegisterInstance(Fake<Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface.ISnapshotSectionDataProvider>());
        container.RegisterType<ITicketsAuthorizationService, TicketsAuthorizationService>();
        container.RegisterType<TicketContextFilter>();

        _host = new HostBuilder()
            .UseOwnUnityServiceProvider(container)
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(services =>
                {
                    services.AddHttpContextAccessor();
                    services.AddTestAuthentication(TestAuthenticationHandler.WorkflowServiceUser);
                    services.AddAuthorization(options => options.AddPolicy("DefaultOrAssumeRcRole", policy => policy.RequireAuthenticatedUser()));
                    services.AddControllers().AddApplicationPart(typeof(TicketsController).Assembly).AddNewtonsoftJson();
                })
                .Configure(app => app.UseRouting().UseAuthentication().UseAuthorization().UseEndpoints(endpoints => endpoints.MapControllers())))
            .Build();
        await _host.StartAsync();
        Client = _host.GetTestClient();
    }

    public async Task DisposeAsync()
    {
        Client.Dispose();
        await _host.StopAsync();
        _host.Dispose();
    }

    public object[] Single(string method) => Assert.Single(Calls, call => call.Method == method).Args;

    public static StringContent Json(object value) => new(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
}
