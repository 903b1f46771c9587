using System.Net;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Xunit;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Formats;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.SignalR.RestApi;
using Dratavo.DorriRo.Service.SignalR.RestApi.Controllers;
using Dratavo.DorriRo.Service.SignalR.RestApi.Factories;
using Dratavo.DorriRo.Service.SignalR.RestApi.Handlers;
using Dratavo.DorriRo.Service.SignalR.RestApi.MessageHandlers;
using Dratavo.DorriRo.Service.SignalR.RestApi.Middleware;
using Dratavo.DorriRo.Service.SignalR.RestApi.Providers;
using Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers;
using Backend.Tests.RestApi;

namespace Backend.Tests.SignalR;

/// <summary>
/// The live-data service's hub, short-term password controller and middleware, and its ticket
/// handlers, wired as its Startup wires them, in a test server. The Startup itself reads its
/// settings from the SQL device database, so the settings are given here. A request carrying
/// the "X-User" header is signed in as that user.
/// </summary>
public sealed class LiveDataTests : IDisposable
{
    private readonly IHost _host;
    private readonly TestServer _server;
    private readonly Messenger _messenger = new(new MessagingConfig { TransportsEnabled = false }, null, null);
    private bool _ticketReadable = true;

    public LiveDataTests()
    {
        _messenger.Initialize("signalr");
        var audience = new JwtAudience { Name = "DefaultApiClient", ClientId = "dorriro", Issuer = "https://127.0.0.1/" };
        var credentials = new DefaultClientCredentialsProvider(new ClientHolderFactory(new SignalRConfiguration { PasswordTimeout = 10 }, new CustomJwtFormat(audience, FakeOf.Create<IEncryptionManager>(("GetTokenKey", (_, _) => new byte[64])))));
        var tickets = FakeOf.Create<ITicketService>(
            ("get_Connection", (_, _) => FakeOf.Create<IConnection>()),
            ("GetTicket", (_, args) => _ticketReadable
                ? Task.FromResult(new ExtendedTicketModel { TicketId = (string)args[0], GroupId = 3 })
                : Task.FromException<ExtendedTicketModel>(new RestRequestException("denied", HttpStatusCode.Forbidden))));
        IHost host = null;
        var hubContext = new Lazy<IHubContext<LiveDataHub>>(() => host.Services.GetRequiredService<IHubContext<LiveDataHub>>());
        var topicHandlers = new ITopicHandler[] { new TicketUpdateTopicHandler(credentials, hubContext, tickets, FakeOf.Create<ITokenGenerator>()) };
        var subscriptions = new DefaultSubscriptionsHandler(new IMessageHandler[] { new TicketUpdateMessageHandler(topicHandlers) }, topicHandlers);
        subscriptions.Subscribe(_messenger);

        host = new HostBuilder().ConfigureWebHost(web => web
            .UseTestServer()
            .ConfigureServices(services =>
            {
                services.AddSignalR();
                services.AddControllers().AddApplicationPart(typeof(LiveDataController).Assembly);
                // The user a request's "X-User" header names.
                services.AddTestAuthentication(request => request.Headers.TryGetValue("X-User", out var user)
                    ? [new Claim(ClaimTypes.Name, "user"), new Claim("UserId", user.ToString())]
                    : null);
                services.AddSingleton<IClientCredentialsProvider>(credentials);
                services.AddSingleton<IMessenger>(_messenger);
                services.AddSingleton<ISubscriptionsHandler>(subscriptions);
            })
            .Configure(app =>
            {
                app.UseMiddleware<ShortTermPasswordAuthorizationMiddleware>(credentials);
                app.UseRouting();
                app.UseAuthentication();
                app.UseAuthorization();
                app.UseEndpoints(endpoints =>
                {
                    endpoints.MapHub<LiveDataHub>("/liveDataHub");
                    endpoints.MapControllers();
                });
            })).Build();
        host.Start();
        _host = host;
        _server = host.GetTestServer();
    }

    [Fact]
    public async Task ASubscribedClientGetsTheTicketUpdate()
    {
        var user = Guid.NewGuid();
        await using var connection = await Connect(await ShortTermPassword(user));
        var received = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        connection.On<JsonElement>("onTopicUpdate", update => received.TrySetResult(update));

        await connection.InvokeAsync("SubscribeTopic", Topic("42"));
        await _messenger.PublishAsync("Ticket.Updated", new OperationMessageContent<TicketModel> { UserId = user, NewValue = new TicketModel { TicketId = "42", GroupId = 3 } });

        var update = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("topicTicketUpdated", update.GetProperty("topicName").GetString());
        Assert.Equal("42", update.GetProperty("data").GetProperty("ticketId").GetString());
    }

    [Fact]
    public async Task AClientThatMayNotReadTheTicketIsNotSubscribed()
    {
        _ticketReadable = false;
        await using var connection = await Connect(await ShortTermPassword(Guid.NewGuid()));
        var received = false;
        connection.On<JsonElement>("onTopicUpdate", _ => received = true);

        await connection.InvokeAsync("SubscribeTopic", Topic("42"));
        await _messenger.PublishAsync("Ticket.Updated", new OperationMessageContent<TicketModel> { NewValue = new TicketModel { TicketId = "42", GroupId = 3 } });
        // A round trip after the publish: an update sent to the connection would come first.
        await connection.InvokeAsync("UnsubscribeTopic", Topic("42"));

        Assert.False(received);
    }

    [Fact]
    public async Task TheShortTermPasswordOpensTheHubAndNothingElseDoes()
    {
        var password = await ShortTermPassword(Guid.NewGuid());
        var client = _server.CreateClient();

        var withPassword = await client.PostAsync("/liveDataHub/negotiate?negotiateVersion=1&stp=" + password, null);
        var wrongPassword = await client.PostAsync("/liveDataHub/negotiate?negotiateVersion=1&stp=" + Guid.NewGuid().ToString("N"), null);
        var noPassword = await client.PostAsync("/liveDataHub/negotiate?negotiateVersion=1", null);
        var anonymous = await client.GetAsync("/stp");

        Assert.Equal(HttpStatusCode.OK, withPassword.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, wrongPassword.StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, noPassword.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
    }

    public void Dispose()
    {
        _host.StopAsync().GetAwaiter().GetResult();
        _host.Dispose();
    }

    private static TopicDescriptor Topic(string ticketId) =>
        new() { TopicName = "topicTicketUpdated", EntityId = ticketId, Context = new Dictionary<string, string> { ["Group"] = "3" } };

    private async Task<string> ShortTermPassword(Guid user)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "/stp");
        request.Headers.Add("X-User", user.ToString());
        var response = await _server.CreateClient().SendAsync(request);
        response.EnsureSuccessStatusCode();
        return JsonSerializer.Deserialize<string>(await response.Content.ReadAsStringAsync());
    }

    private async Task<HubConnection> Connect(string password)
    {
        var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(_server.BaseAddress, "liveDataHub?stp=" + password), options =>
            {
                options.Transports = HttpTransportType.LongPolling;
                options.HttpMessageHandlerFactory = _ => _server.CreateHandler();
            })
            .Build();
        await connection.StartAsync();
        return connection;
    }
}
