using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Backend.Tests.LocationAdapters
{
    /// <summary>
    /// Stands in for a vendor cloud on a free port on 127.0.0.1: answers each path (without query)
    /// with its canned JSON, anything else with 404, and keeps the requests it saw.
    /// </summary>
    internal sealed class VendorHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IDictionary<string, string> _routes;

        public VendorHttpServer(IDictionary<string, string> routes)
        {
            _routes = routes;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            _ = ServeAsync();
        }

        public string Url { get; }

        public List<string> Requests { get; } = new List<string>();

        public List<string> Authorizations { get; } = new List<string>();

        public void Dispose() => _listener.Close();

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

                lock (Requests)
                {
                    Requests.Add(context.Request.Url.PathAndQuery);
                    Authorizations.Add(context.Request.Headers["Authorization"]);
                }

                var found = _routes.TryGetValue(context.Request.Url.AbsolutePath, out var body);
                var bytes = Encoding.UTF8.GetBytes(found ? body : "{}");
                context.Response.StatusCode = found ? 200 : 404;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }
    }
}
