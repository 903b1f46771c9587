using System.Net;
using Dratavo.Comm;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.MobiControl.DeploymentServer;
using Xunit;
using static Backend.Tests.CommConnections.CommPeers;

namespace Backend.Tests.CommConnections2;

public class DeploymentServerTests
{
    [Fact]
    public async Task ServerAnswersPing()
    {
        int port = FreePort();
        using var server = new Server();
        server.Configuration.LocalCertificate = Certificate;
        server.Protocol.Start();
        server.Start(new[] { new IPEndPoint(IPAddress.Loopback, port) });
        using var client = new CommEnvironment();
        client.Configuration.Ssl = true;

        var connection = await client.ConnectAsync("127.0.0.1", port, null, true, 5000);
        var reply = await connection.SendRequestAsync(new PingServerMsg(), 5000);

        Assert.Equal("Test", Assert.IsAssignableFrom<PingServerMsg>(reply).ServerName);
    }
}
