// Stands for a camera's ONVIF device, media and PTZ services (no camera here): a small SOAP 1.2
// responder on 127.0.0.1 answering the operations the video agent calls, checking the WS-Security
// UsernameToken digest, keeping profiles, encoder configurations and a pan/tilt/zoom position, and
// handing out the RTSP stream's URI. It also answers WS-Discovery probes on a UDP port.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CameraStandIn;

public sealed class OnvifResponder : IAsyncDisposable
{
    private static readonly XNamespace Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    private static readonly XNamespace Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
    private const string Namespaces = "xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:tds=\"http://www.onvif.org/ver10/device/wsdl\" xmlns:trt=\"http://www.onvif.org/ver10/media/wsdl\" xmlns:tptz=\"http://www.onvif.org/ver20/ptz/wsdl\"";

    private readonly WebApplication _app;
    private readonly string _streamUri;
    private readonly string _user;
    private readonly string _password;
    private readonly object _lock = new();
    private readonly Dictionary<string, Encoder> _encoders = new()
    {
        ["vec_1"] = new Encoder { Name = "MainStream", UseCount = 1, Width = 1920, Height = 1080 },
        ["vec_2"] = new Encoder { Name = "SpareStream", UseCount = 0, Width = 640, Height = 480 }
    };
    private readonly List<Profile> _profiles = [new Profile { Token = "profile_1", Name = "Profile_1", Source = true, EncoderToken = "vec_1", Ptz = true }];
    private UdpClient _discovery;

    private OnvifResponder(WebApplication app, string streamUri, string user, string password)
    {
        _app = app;
        _streamUri = streamUri;
        _user = user;
        _password = password;
    }

    public string DeviceServiceUrl { get; private set; }

    /// <summary>Pan, tilt and zoom position, moved by ContinuousMove.</summary>
    public (float Pan, float Tilt, float Zoom) Position { get; private set; }

    public bool Moving { get; private set; }

    public static async Task<OnvifResponder> StartAsync(string streamUri, string user, string password, int port = 0)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();
        var responder = new OnvifResponder(app, streamUri, user, password);
        app.MapPost("/onvif/{service}", responder.HandleAsync);
        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        responder.DeviceServiceUrl = address.TrimEnd('/') + "/onvif/device_service";
        return responder;
    }

    /// <summary>Answers WS-Discovery probes on a loopback UDP port; returns the port.</summary>
    public int StartDiscoveryResponder(int port = 0)
    {
        _discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        _ = Task.Run(async () =>
        {
            while (true)
            {
                UdpReceiveResult probe;
                try { probe = await _discovery.ReceiveAsync(); } catch (Exception) { return; }
                var messageId = XDocument.Parse(Encoding.UTF8.GetString(probe.Buffer)).Descendants().FirstOrDefault(e => e.Name.LocalName == "MessageID")?.Value;
                var match = $"""
                    <?xml version="1.0" encoding="utf-8"?>
                    <s:Envelope xmlns:s="http://www.w3.org/2003/05/soap-envelope" xmlns:a="http://schemas.xmlsoap.org/ws/2004/08/addressing" xmlns:d="http://schemas.xmlsoap.org/ws/2005/04/discovery">
                    <s:Header><a:Action>http://schemas.xmlsoap.org/ws/2005/04/discovery/ProbeMatches</a:Action><a:RelatesTo>{messageId}</a:RelatesTo></s:Header>
                    <s:Body><d:ProbeMatches><d:ProbeMatch><a:EndpointReference><a:Address>urn:uuid:00000000-0000-0000-0000-000000000001</a:Address></a:EndpointReference>
                    <d:Types>dn:NetworkVideoTransmitter</d:Types><d:Scopes>onvif://www.onvif.org/hardware/StandInCam onvif://www.onvif.org/name/CameraStandIn onvif://www.onvif.org/mfr/StandIn</d:Scopes>
                    <d:XAddrs>{DeviceServiceUrl}</d:XAddrs><d:MetadataVersion>1</d:MetadataVersion></d:ProbeMatch></d:ProbeMatches></s:Body></s:Envelope>
                    """;
                var bytes = Encoding.UTF8.GetBytes(match);
                await _discovery.SendAsync(bytes, bytes.Length, probe.RemoteEndPoint);
            }
        });
        return ((IPEndPoint)_discovery.Client.LocalEndPoint!).Port;
    }

    public async ValueTask DisposeAsync()
    {
        _discovery?.Dispose();
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    private async Task HandleAsync(HttpContext context)
    {
        var envelope = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
        var operation = envelope.Root!.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
        string body;
        if (operation.Name.LocalName != "GetSystemDateAndTime" && !Authenticated(envelope))
        {
            context.Response.StatusCode = 400;
            body = "<s:Fault><s:Code><s:Value>s:Sender</s:Value><s:Subcode><s:Value>ter:NotAuthorized</s:Value></s:Subcode></s:Code><s:Reason><s:Text xml:lang=\"en\">Sender not authorized</s:Text></s:Reason></s:Fault>";
        }
        else
        {
            lock (_lock)
            {
                body = Answer(operation);
            }
        }

        context.Response.ContentType = "application/soap+xml; charset=utf-8";
        await context.Response.WriteAsync($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><s:Envelope {Namespaces}><s:Body>{body}</s:Body></s:Envelope>");
    }

    private bool Authenticated(XDocument envelope)
    {
        var token = envelope.Descendants(Wsse + "UsernameToken").FirstOrDefault();
        if (token is null || token.Element(Wsse + "Username")?.Value != _user) return false;
        var nonce = Convert.FromBase64String(token.Element(Wsse + "Nonce")?.Value ?? "");
        var created = token.Element(Wsu + "Created")?.Value ?? "";
        var expected = Convert.ToBase64String(SHA1.HashData([.. nonce, .. Encoding.UTF8.GetBytes(created + _password)]));
        return token.Element(Wsse + "Password")?.Value == expected;
    }

    private string Answer(XElement operation)
    {
        string Arg(string name) => operation.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
        var url = DeviceServiceUrl;
        switch (operation.Name.LocalName)
        {
            case "GetSystemDateAndTime":
                var now = DateTime.UtcNow;
                return $"<tds:GetSystemDateAndTimeResponse><tds:SystemDateAndTime><tt:DateTimeType>NTP</tt:DateTimeType><tt:DaylightSavings>false</tt:DaylightSavings><tt:UTCDateTime><tt:Time><tt:Hour>{now.Hour}</tt:Hour><tt:Minute>{now.Minute}</tt:Minute><tt:Second>{now.Second}</tt:Second></tt:Time><tt:Date><tt:Year>{now.Year}</tt:Year><tt:Month>{now.Month}</tt:Month><tt:Day>{now.Day}</tt:Day></tt:Date></tt:UTCDateTime></tds:SystemDateAndTime></tds:GetSystemDateAndTimeResponse>";
            case "GetServices":
                return "<tds:GetServicesResponse>" +
                       ServiceXml("http://www.onvif.org/ver10/device/wsdl", url) +
                       ServiceXml("http://www.onvif.org/ver10/media/wsdl", url.Replace("device_service", "media")) +
                       ServiceXml("http://www.onvif.org/ver20/ptz/wsdl", url.Replace("device_service", "ptz")) +
                       "</tds:GetServicesResponse>";
            case "GetCapabilities":
                return $"<tds:GetCapabilitiesResponse><tds:Capabilities><tt:Media><tt:XAddr>{url.Replace("device_service", "media")}</tt:XAddr><tt:StreamingCapabilities><tt:RTPMulticast>false</tt:RTPMulticast><tt:RTP_TCP>true</tt:RTP_TCP><tt:RTP_RTSP_TCP>true</tt:RTP_RTSP_TCP></tt:StreamingCapabilities></tt:Media><tt:PTZ><tt:XAddr>{url.Replace("device_service", "ptz")}</tt:XAddr></tt:PTZ></tds:Capabilities></tds:GetCapabilitiesResponse>";
            case "GetServiceCapabilities" when operation.Name.NamespaceName.Contains("ptz"):
                return "<tptz:GetServiceCapabilitiesResponse><tptz:Capabilities MoveStatus=\"true\" StatusPosition=\"true\"/></tptz:GetServiceCapabilitiesResponse>";
            case "GetServiceCapabilities":
                return "<trt:GetServiceCapabilitiesResponse><trt:Capabilities><trt:StreamingCapabilities RTPMulticast=\"false\" RTP_TCP=\"true\" RTP_RTSP_TCP=\"true\"/></trt:Capabilities></trt:GetServiceCapabilitiesResponse>";
            case "GetProfiles":
                return "<trt:GetProfilesResponse>" + string.Concat(_profiles.Select(p => ProfileXml("trt:Profiles", p))) + "</trt:GetProfilesResponse>";
            case "GetProfile":
                return "<trt:GetProfileResponse>" + ProfileXml("trt:Profile", _profiles.First(p => p.Token == Arg("ProfileToken"))) + "</trt:GetProfileResponse>";
            case "CreateProfile":
                var created = new Profile { Token = Arg("Token"), Name = Arg("Name") };
                _profiles.Add(created);
                return "<trt:CreateProfileResponse>" + ProfileXml("trt:Profile", created) + "</trt:CreateProfileResponse>";
            case "GetVideoSourceConfigurations":
                return "<trt:GetVideoSourceConfigurationsResponse><trt:Configurations token=\"vsc_1\"><tt:Name>VideoSource</tt:Name><tt:UseCount>1</tt:UseCount><tt:SourceToken>vs_1</tt:SourceToken></trt:Configurations></trt:GetVideoSourceConfigurationsResponse>";
            case "GetVideoEncoderConfigurations":
                return "<trt:GetVideoEncoderConfigurationsResponse>" + string.Concat(_encoders.Select(e => EncoderXml("trt:Configurations", e.Key))) + "</trt:GetVideoEncoderConfigurationsResponse>";
            case "GetVideoEncoderConfiguration":
                return "<trt:GetVideoEncoderConfigurationResponse>" + EncoderXml("trt:Configuration", Arg("ConfigurationToken")) + "</trt:GetVideoEncoderConfigurationResponse>";
            case "GetVideoEncoderConfigurationOptions":
                return "<trt:GetVideoEncoderConfigurationOptionsResponse><trt:Options><tt:H264>" +
                       "<tt:ResolutionsAvailable><tt:Width>1920</tt:Width><tt:Height>1080</tt:Height></tt:ResolutionsAvailable>" +
                       "<tt:ResolutionsAvailable><tt:Width>1280</tt:Width><tt:Height>720</tt:Height></tt:ResolutionsAvailable>" +
                       "<tt:ResolutionsAvailable><tt:Width>640</tt:Width><tt:Height>480</tt:Height></tt:ResolutionsAvailable>" +
                       "<tt:GovLengthRange><tt:Min>1</tt:Min><tt:Max>60</tt:Max></tt:GovLengthRange><tt:FrameRateRange><tt:Min>1</tt:Min><tt:Max>30</tt:Max></tt:FrameRateRange>" +
                       "</tt:H264></trt:Options></trt:GetVideoEncoderConfigurationOptionsResponse>";
            case "SetVideoEncoderConfiguration":
                var configuration = operation.Elements().First(e => e.Name.LocalName == "Configuration");
                string Value(string name) => configuration.Descendants().First(e => e.Name.LocalName == name).Value;
                var encoder = _encoders[configuration.Attribute("token")!.Value];
                encoder.Name = Value("Name");
                encoder.Width = int.Parse(Value("Width"), CultureInfo.InvariantCulture);
                encoder.Height = int.Parse(Value("Height"), CultureInfo.InvariantCulture);
                encoder.GovLength = int.Parse(Value("GovLength"), CultureInfo.InvariantCulture);
                encoder.FrameRate = int.Parse(Value("FrameRateLimit"), CultureInfo.InvariantCulture);
                return "<trt:SetVideoEncoderConfigurationResponse/>";
            case "AddVideoSourceConfiguration":
                // Like a camera, the call takes the configuration's token, not its source's ("vs_1").
                if (Arg("ConfigurationToken") != "vsc_1") throw new InvalidOperationException("No video source configuration " + Arg("ConfigurationToken"));
                _profiles.First(p => p.Token == Arg("ProfileToken")).Source = true;
                return "<trt:AddVideoSourceConfigurationResponse/>";
            case "AddVideoEncoderConfiguration":
                _profiles.First(p => p.Token == Arg("ProfileToken")).EncoderToken = Arg("ConfigurationToken");
                _encoders[Arg("ConfigurationToken")].UseCount++;
                return "<trt:AddVideoEncoderConfigurationResponse/>";
            case "AddPTZConfiguration":
                _profiles.First(p => p.Token == Arg("ProfileToken")).Ptz = true;
                return "<trt:AddPTZConfigurationResponse/>";
            case "GetStreamUri":
                return $"<trt:GetStreamUriResponse><trt:MediaUri><tt:Uri>{_streamUri}</tt:Uri><tt:InvalidAfterConnect>false</tt:InvalidAfterConnect><tt:InvalidAfterReboot>false</tt:InvalidAfterReboot><tt:Timeout>PT0S</tt:Timeout></trt:MediaUri></trt:GetStreamUriResponse>";
            case "GetConfigurations":
                return "<tptz:GetConfigurationsResponse><tptz:PTZConfiguration token=\"ptz_1\"><tt:Name>PTZ</tt:Name><tt:NodeToken>node_1</tt:NodeToken></tptz:PTZConfiguration></tptz:GetConfigurationsResponse>";
            case "ContinuousMove":
                var velocity = operation.Elements().First(e => e.Name.LocalName == "Velocity");
                float Speed(string axis, string attribute) =>
                    float.Parse(velocity.Elements().FirstOrDefault(e => e.Name.LocalName == axis)?.Attribute(attribute)?.Value ?? "0", CultureInfo.InvariantCulture);
                Position = (Math.Clamp(Position.Pan + Speed("PanTilt", "x"), -1, 1), Math.Clamp(Position.Tilt + Speed("PanTilt", "y"), -1, 1), Math.Clamp(Position.Zoom + Speed("Zoom", "x"), 0, 1));
                Moving = true;
                return "<tptz:ContinuousMoveResponse/>";
            case "Stop":
                Moving = false;
                return "<tptz:StopResponse/>";
            case "GetStatus":
                return FormattableString.Invariant($"<tptz:GetStatusResponse><tptz:PTZStatus><tt:Position><tt:PanTilt x=\"{Position.Pan}\" y=\"{Position.Tilt}\"/><tt:Zoom x=\"{Position.Zoom}\"/></tt:Position><tt:MoveStatus><tt:PanTilt>{(Moving ? "MOVING" : "IDLE")}</tt:PanTilt></tt:MoveStatus></tptz:PTZStatus></tptz:GetStatusResponse>");
            default:
                throw new InvalidOperationException("Operation not answered: " + operation.Name);
        }
    }

    private static string ServiceXml(string ns, string xaddr) =>
        $"<tds:Service><tds:Namespace>{ns}</tds:Namespace><tds:XAddr>{xaddr}</tds:XAddr><tds:Version><tt:Major>2</tt:Major><tt:Minor>60</tt:Minor></tds:Version></tds:Service>";

    private string ProfileXml(string element, Profile profile)
    {
        var xml = new StringBuilder($"<{element} token=\"{profile.Token}\" fixed=\"false\"><tt:Name>{profile.Name}</tt:Name>");
        if (profile.Source) xml.Append("<tt:VideoSourceConfiguration token=\"vsc_1\"><tt:Name>VideoSource</tt:Name><tt:UseCount>1</tt:UseCount><tt:SourceToken>vs_1</tt:SourceToken></tt:VideoSourceConfiguration>");
        if (profile.EncoderToken is not null) xml.Append(EncoderXml("tt:VideoEncoderConfiguration", profile.EncoderToken));
        if (profile.Ptz)
        {
            xml.Append("<tt:PTZConfiguration token=\"ptz_1\"><tt:Name>PTZ</tt:Name><tt:UseCount>1</tt:UseCount><tt:NodeToken>node_1</tt:NodeToken>" +
                       "<tt:DefaultPTZSpeed><tt:PanTilt x=\"0.5\" y=\"0.5\"/><tt:Zoom x=\"0.5\"/></tt:DefaultPTZSpeed>" +
                       "<tt:PanTiltLimits><tt:Range><tt:URI>http://www.onvif.org/ver10/tptz/PanTiltSpaces/PositionGenericSpace</tt:URI><tt:XRange><tt:Min>-1</tt:Min><tt:Max>1</tt:Max></tt:XRange><tt:YRange><tt:Min>-1</tt:Min><tt:Max>1</tt:Max></tt:YRange></tt:Range></tt:PanTiltLimits>" +
                       "<tt:ZoomLimits><tt:Range><tt:URI>http://www.onvif.org/ver10/tptz/ZoomSpaces/PositionGenericSpace</tt:URI><tt:XRange><tt:Min>0</tt:Min><tt:Max>1</tt:Max></tt:XRange></tt:Range></tt:ZoomLimits></tt:PTZConfiguration>");
        }

        return xml.Append($"</{element}>").ToString();
    }

    private string EncoderXml(string element, string token)
    {
        var encoder = _encoders[token];
        return $"<{element} token=\"{token}\"><tt:Name>{encoder.Name}</tt:Name><tt:UseCount>{encoder.UseCount}</tt:UseCount><tt:Encoding>H264</tt:Encoding>" +
               $"<tt:Resolution><tt:Width>{encoder.Width}</tt:Width><tt:Height>{encoder.Height}</tt:Height></tt:Resolution><tt:Quality>5</tt:Quality>" +
               $"<tt:RateControl><tt:FrameRateLimit>{encoder.FrameRate}</tt:FrameRateLimit><tt:EncodingInterval>1</tt:EncodingInterval><tt:BitrateLimit>4096</tt:BitrateLimit></tt:RateControl>" +
               $"<tt:H264><tt:GovLength>{encoder.GovLength}</tt:GovLength><tt:H264Profile>Baseline</tt:H264Profile></tt:H264></{element}>";
    }

    /// <summary>The encoder configuration as the device now holds it.</summary>
    public (string Name, int Width, int Height, int GovLength) EncoderState(string token)
    {
        lock (_lock)
        {
            var encoder = _encoders[token];
            return (encoder.Name, encoder.Width, encoder.Height, encoder.GovLength);
        }
    }

    private sealed class Encoder
    {
        public string Name { get; set; }
        public int UseCount { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int GovLength { get; set; } = 30;
        public int FrameRate { get; set; } = 25;
    }

    private sealed class Profile
    {
        public string Token { get; init; }
        public string Name { get; set; }
        public bool Source { get; set; }
        public string EncoderToken { get; set; }
        public bool Ptz { get; set; }
    }
}
