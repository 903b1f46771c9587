using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Backend.Tests.CommConnections.CommPeers;

namespace Backend.Tests.CommConnections2;

/// <summary>
/// Stands on 127.0.0.1 for the device-management REST calls of the DS client: the token, the
/// deployment server list, and the signing of client certificates by the given authority.
/// </summary>
internal sealed class McRestServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly X509Certificate2 _authority;
    private readonly string _deploymentServerAddress;

    public McRestServer(X509Certificate2 authority, string deploymentServerAddress)
    {
        _authority = authority;
        _deploymentServerAddress = deploymentServerAddress;
        Port = FreePort();
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        _ = ServeAsync();
    }

    public int Port { get; }

    public void Dispose()
    {
        _listener.Close();
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = await reader.ReadToEndAsync();
            }

            string path = context.Request.Url.AbsolutePath;
            string answer = path.EndsWith("/api/token") ? """{"access_token":"mc-token","token_type":"Bearer","expires_in":3600}"""
                : path.EndsWith("/api/servers") ? new JsonObject { ["DeploymentServers"] = new JsonArray(new JsonObject { ["Name"] = "DS", ["PrimaryManagementAddress"] = _deploymentServerAddress }) }.ToJsonString()
                : path.EndsWith("/api/integration/dorriro/certificates/sign") ? new JsonObject { ["CertData"] = Sign(JsonNode.Parse(body)["CertData"].GetValue<string>()) }.ToJsonString()
                : null;
            var bytes = Encoding.UTF8.GetBytes(answer ?? string.Empty);
            context.Response.StatusCode = answer == null ? 404 : 200;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private string Sign(string signingRequest)
    {
        var request = CertificateRequest.LoadSigningRequest(Convert.FromBase64String(signingRequest), HashAlgorithmName.SHA256, CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions, RSASignaturePadding.Pkcs1);
        using var certificate = request.Create(_authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(365), RandomNumberGenerator.GetBytes(8));
        return certificate.ExportCertificatePem();
    }
}
