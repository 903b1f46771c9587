using System.Reflection;
using System.Security.Claims;
using Xunit;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.RemoteControl;
using Dratavo.RemoteControl.Server;
using Dratavo.RemoteControl.Server.Interfaces;

namespace Backend.Tests.RemoteControl;

/// <summary>
/// The activity log of a remote-control session (133's internal RemoteControlActivityClient, made
/// through reflection) for a viewer working on an external incident, whose service is faked.
/// </summary>
public class RemoteControlActivityClientTests
{
    [Fact]
    public async Task SessionEnd_IsLoggedOnTheStartActivityAndKeepsTheSession()
    {
        var logged = new List<RemoteControlActivityModel>();
        var removedChannels = new List<int>();
        var context = new ClientContext { OAuthToken = "token", ExternalTicketId = Guid.NewGuid().ToString() };
        var session = FakeOf.Create<ISession>(
            ("get_DeviceId", (_, _) => "dev-1"),
            ("GetClientContext", (_, _) => context),
            ("RemoveChannel", (_, a) => { removedChannels.Add((int)a[0]); return null; }));
        var workbench = FakeOf.Create<IWorkbenchService>(
            ("HasAccess", (_, _) => Task.FromResult(true)),
            ("CreateActivity", (_, a) =>
            {
                var activity = (RemoteControlActivityModel)a[2];
                logged.Add(activity);
                return Task.FromResult<ActivityModel>(new RemoteControlActivityModel { ActivityId = activity.ActivityId ?? 41, DeviceId = activity.DeviceId });
            }));
        var tokens = FakeOf.Create<ITokenGenerator>(
            ("GetIdentityFromToken", (_, _) => new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "viewer") })),
            ("GenerateHelpDeskToken", (_, _) => "helpdesk"));
        var client = CreateClient(session, 3, tokens, workbench);
        var create = client.GetType().GetMethod("CreateRemoteControlActivity");

        await (Task<RemoteControlActivityModel>)create.Invoke(client, new object[] { true });
        var end = await (Task<RemoteControlActivityModel>)create.Invoke(client, new object[] { false });

        Assert.Equal(41, end.ActivityId);
        Assert.Equal(2, logged.Count);
        Assert.Equal((null, "dev-1"), (logged[0].ActivityId, logged[0].DeviceId));
        Assert.Equal(41, logged[1].ActivityId);
        Assert.NotNull(logged[1].TerminationDate);
        Assert.Empty(removedChannels);
    }

    /// <summary>
    /// The attachment service can only come from the "activitiesRestApi" entry of the test's
    /// App.config; no call reaches any of the services' addresses.
    /// </summary>
    private static object CreateClient(ISession session, int channelId, ITokenGenerator tokens, IWorkbenchService workbench)
    {
        var assembly = typeof(RemoteControlService).Assembly;
        var rcSession = Activator.CreateInstance(assembly.GetType("Dratavo.DorriRo.Service.RemoteControl.RemoteControlSession"), true);
        rcSession.GetType().GetProperty("Session").SetValue(rcSession, session);
        rcSession.GetType().GetProperty("ChannelId").SetValue(rcSession, channelId);
        var api = new RestApiConfigModel { Name = "unused", BaseUri = "http://127.0.0.1:9/" };
        return Activator.CreateInstance(assembly.GetType("Dratavo.DorriRo.Service.RemoteControl.RemoteControlActivityClient"),
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
            new object[] { rcSession, tokens, workbench, new TicketServiceClient(api), new ActivityServiceClient(api), null, new DeviceServiceClient(api) }, null);
    }
}
