using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Backend.Tests.TorreRel;
using Dratavo.Comm;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;
using Unity;
using Xunit;

namespace Backend.Tests.Insight;

public class FindDeviceTests
{
    private readonly FakeInsightDatabase _database = new();
    private readonly RecordingConnection _connection = new();

    private IFindDeviceService CreateService()
    {
        var container = new UnityContainer();
        container.RegisterInstance<IDatabase>(_database);
        container.RegisterInstance(Fake<ILandanixServiceClient>.Of(("add_OnServerConnected", _ => null), ("add_OnServerDisconnected", _ => null)));
        container.RegisterInstance(Fake<IReadOnlyHostProvider>.Of());
        container.RegisterInstance(Fake<ILastKnownPositionRepository>.Of());
        container.RegisterInstance(Fake<ICloudCredentialsProvider>.Of());
        container.ConfigureFindDevice();
        return container.Resolve<IFindDeviceService>();
    }

    private void Send(IFindDeviceService service, string json)
        => service.Process(_connection, new MemoryStream(Encoding.UTF8.GetBytes(json)));

    [Fact]
    public void DeviceInfoRequest_GoesToItsProcessor_WhichAnswersWithTheDeviceData()
    {
        _database.Scalars["fd_GetDeviceData"] = """{"dev":{"conn":1,"nm":"Scanner 7","model":"TC52"}}""";

        Send(CreateService(), """{"typ":"FindHuntGetDevInfo","mode":"req","sId":0,"dId":"dev-1"}""");

        var (name, parameters) = Assert.Single(_database.Calls);
        Assert.Equal(("fd_GetDeviceData", "dev-1"), (name, parameters["mcDeviceId"]));
        var reply = Assert.Single(_connection.Sent);
        Assert.Contains("\"mode\":\"resp\"", reply);
        Assert.Contains("\"status\":\"ok\"", reply);
        Assert.Contains("\"nm\":\"Scanner 7\"", reply);
    }

    [Fact]
    public void DeviceInfoRequest_ForAnUnknownDevice_IsEchoedBackAsOk()
    {
        Send(CreateService(), """{"typ":"FindHuntGetDevInfo","mode":"req","sId":0,"dId":"gone"}""");

        var reply = Assert.Single(_connection.Sent);
        Assert.Contains("\"dId\":\"gone\"", reply);
        Assert.Contains("\"status\":\"ok\"", reply);
        Assert.DoesNotContain("\"dev\"", reply);
    }

    [Fact]
    public void UnsnoozeRequest_GoesToItsProcessor_IsStoredAndAnswered()
    {
        Send(CreateService(), """{"typ":"UnsnoozeDevice","mode":"req","sId":0,"devLst":["a","b"]}""");

        var (name, parameters) = Assert.Single(_database.Calls);
        Assert.Equal(("fd_UnsnoozeDevice", "a,b"), (name, parameters["devices"]));
        Assert.Contains("\"status\":\"ok\"", Assert.Single(_connection.Sent));
    }

    [Fact]
    public void SessionInfoRequest_ForASessionWithoutInfo_IsAnsweredWithItsLog()
    {
        var log = new DataTable();
        log.Columns.Add("msgType");
        log.Columns.Add("source");
        log.Columns.Add("msg");
        log.Columns.Add("time");
        log.Rows.Add("FindHuntInfo", "XBR", "Near the dock", "12");
        _database.Tables["fd_GetSessionLog"] = log;
        _database.Tables["fd_GetSessionInfo"] = new DataTable();

        Send(CreateService(), """{"typ":"FindHuntGetSessInfo","mode":"req","sId":7}""");

        var reply = Assert.Single(_connection.Sent);
        Assert.Contains("\"status\":\"ok\"", reply);
        Assert.Contains("\"msg\":\"Near the dock\"", reply);
    }

    [Fact]
    public void ClosingTheConnection_UnlocksEverySessionItLocked()
    {
        _database.Scalars["fd_LockSession"] = 1;
        var service = CreateService();
        Send(service, """{"typ":"FindHuntLockSess","mode":"req","sId":5}""");
        Send(service, """{"typ":"FindHuntLockSess","mode":"req","sId":6}""");

        service.OnClosed(_connection);

        var unlocked = _database.Calls.Where(c => c.Name == "fd_UnlockSession").Select(c => (int)c.Parameters["sId"]).OrderBy(id => id);
        Assert.Equal(new[] { 5, 6 }, unlocked);
    }

    private sealed class RecordingConnection : IConnection
    {
        public List<string> Sent { get; } = new();
        public string Name { get; set; } = "test";
        public EndPoint RemoteEndPoint => new IPEndPoint(IPAddress.Loopback, 1);
        public EndPoint LocalEndPoint => new IPEndPoint(IPAddress.Loopback, 2);
        public string RemoteEndPointAsString => "127.0.0.1:1";
        public bool IsConnected => true;
        public bool IsEncrypted => false;
        public SSLError SslError => default;
        public X509Certificate RemoteCertificate => null;
        public ConnectionType ConnectionType => default;
        public void Send(ReadOnlySpan<byte> frame) => Sent.Add(Encoding.UTF8.GetString(frame));
        public void Disconnect() { }
    }
}
