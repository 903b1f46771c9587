using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Backend.Tests.CommConnections;
using Dratavo.DorriRo.Utility.Admin.Experimental.CommConnectionTest;
using Dratavo.MobiControl.DeploymentServer;
using Xunit;

namespace Backend.Tests.AdminUtility
{
    public class ExperimentalCommConnectionTests
    {
        [Fact]
        public async Task CommTest_ListsTheHostsWithAPortAndMarksTheRowOfTheHostItReaches()
        {
            int port = CommPeers.FreePort();
            using var dsHost = new Server(false);
            dsHost.Configuration.LocalCertificate = CommPeers.Certificate;
            dsHost.Configuration.RequireClientCertificate = false;
            dsHost.Start(new[] { port });
            using var commClient = new CommClient();

            Assert.True(commClient.Start(new[]
            {
                new HostModel { ServerType = "XDS", HostId = "broken", Host = "127.0.0.1", CommPort = 0 },
                new HostModel { ServerType = "XDS", HostId = "ds", Host = "127.0.0.1", CommPort = port },
            }));

            var row = Assert.Single(commClient.Connections.Rows.Cast<DataRow>());
            Assert.Equal((1, "ds"), ((int)row["Id"], (string)row["PublicId"]));
            Assert.True(await CommPeers.WaitFor(() => (bool)row["Connected"], connected => connected));
        }
    }
}
