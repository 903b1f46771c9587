using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Backend.Tests.FrameworkClient
{
    /// <summary>
    /// Answers the requests sent to a free port on 127.0.0.1 with one response (which a test may
    /// change between requests) and keeps the last request.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalHttpServer(int statusCode, string responseBody)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            _listener.Start();
            StatusCode = statusCode;
            ResponseBody = responseBody;
            _ = ServeAsync();
        }

        public int Port { get; }

        public int StatusCode { get; set; }

        public string ResponseBody { get; set; }

        public string Method { get; private set; }

        public string PathAndQuery { get; private set; }

        public string Authorization { get; private set; }

        public string Body { get; private set; }

        public int RequestCount { get; private set; }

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

                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    Body = await reader.ReadToEndAsync();
                }

                RequestCount++;
                Method = context.Request.HttpMethod;
                PathAndQuery = context.Request.Url.PathAndQuery;
                Authorization = context.Request.Headers["Authorization"];

                var bytes = Encoding.UTF8.GetBytes(ResponseBody);
                context.Response.StatusCode = StatusCode;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }
    }
}
