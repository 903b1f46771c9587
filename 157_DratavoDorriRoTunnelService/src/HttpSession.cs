using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.Comm;

namespace Dratavo.DorriRo.Tunnel.Service
{
    /// <summary>
    /// A web console session: each browser request is written to the device channel as an
    /// HTTP/1.1 request for the path after the tunnel prefix, and the device's answer is read back
    /// and returned to the browser. The channel stays open between the requests of a keep-alive
    /// browser connection.
    /// </summary>
    public class HttpSession : Session
    {
        private static readonly HashSet<string> SkippedResponseHeaders = new(StringComparer.OrdinalIgnoreCase)
        {
            "Transfer-Encoding", "Content-Length", "Connection", "Keep-Alive"
        };

        private readonly string _hostName;
        private readonly byte[] _buffer = new byte[8192];
        private int _start;
        private int _end;
        private DateTime _lastActivity = DateTime.UtcNow;

        public HttpSession(ISessionChannel channel, string hostName, CancellationToken token)
            : base(channel, token)
        {
            _hostName = hostName;
        }

        /// <summary>
        /// Gets a value indicating whether the session has been idle for the channel's timeout.
        /// </summary>
        public bool IsTimedout => (DateTime.UtcNow - _lastActivity).TotalMilliseconds >= _channel.Timeout;

        public override async Task Process(HttpListenerContext context)
        {
            _lastActivity = DateTime.UtcNow;
            var response = context.Response;
            try
            {
                if (!_channel.IsConnected)
                {
                    _start = _end = 0;
                    await _channel.ConnectAsync();
                }

                var request = await BuildRequest(context.Request);
                await _channel.WriteAsync(request, 0, request.Length);
                await RelayResponse(context);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Error($"[Session {SessionId}]: {ex.Message}");
                _channel.Close();
                TrySetStatus(response, HttpStatusCode.Forbidden);
            }
            catch (Exception ex)
            {
                Log.Error($"[Session {SessionId}]: Request failed: {ex}");
                _channel.Close();
                TrySetStatus(response, HttpStatusCode.BadGateway);
            }
            finally
            {
                _lastActivity = DateTime.UtcNow;
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                    // The browser may have gone already.
                }
            }
        }

        private async Task<byte[]> BuildRequest(HttpListenerRequest request)
        {
            var parts = ParseRequestUrl(request.RawUrl) ?? throw new ArgumentException($"Invalid request URL: {request.Url}");

            byte[] body;
            using (var content = new MemoryStream())
            {
                if (request.HasEntityBody)
                    await request.InputStream.CopyToAsync(content, _token);
                body = content.ToArray();
            }

            var text = new StringBuilder();
            text.Append($"{request.HttpMethod} /{parts[3]} HTTP/1.1\r\n");
            text.Append($"Host: {(parts[1] == null ? "127.0.0.1" : Uri.UnescapeDataString(parts[1]))}{(parts[2] == null ? "" : ":" + parts[2])}\r\n");
            foreach (string name in request.Headers)
            {
                if (name.Equals("Host", StringComparison.OrdinalIgnoreCase) || name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) ||
                    name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase) || name.Equals("Connection", StringComparison.OrdinalIgnoreCase))
                    continue;
                text.Append($"{name}: {request.Headers[name]}\r\n");
            }
            text.Append($"X-Forwarded-Host: {_hostName}\r\n");
            text.Append("Connection: keep-alive\r\n");
            if (body.Length > 0)
                text.Append($"Content-Length: {body.Length}\r\n");
            text.Append("\r\n");

            var head = Encoding.ASCII.GetBytes(text.ToString());
            var result = new byte[head.Length + body.Length];
            head.CopyTo(result, 0);
            body.CopyTo(result, head.Length);
            return result;
        }

        private async Task RelayResponse(HttpListenerContext context)
        {
            var response = context.Response;
            var status = (await ReadLine()).Split(' ', 3);
            if (status.Length < 2 || !status[0].StartsWith("HTTP/", StringComparison.Ordinal) || !int.TryParse(status[1], out int code))
                throw new InvalidDataException($"Invalid response from device: {string.Join(" ", status)}");

            response.StatusCode = code;
            if (status.Length > 2)
                response.StatusDescription = status[2];

            long contentLength = -1;
            bool chunked = false;
            bool close = false;
            string line;
            while ((line = await ReadLine()).Length > 0)
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;

                var name = line.Substring(0, colon).Trim();
                var value = line.Substring(colon + 1).Trim();
                if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                    long.TryParse(value, out contentLength);
                else if (name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                    chunked = value.Contains("chunked", StringComparison.OrdinalIgnoreCase);
                else if (name.Equals("Connection", StringComparison.OrdinalIgnoreCase))
                    close = value.Equals("close", StringComparison.OrdinalIgnoreCase);

                if (SkippedResponseHeaders.Contains(name))
                    continue;
                if (name.Equals("Location", StringComparison.OrdinalIgnoreCase) && value.StartsWith('/'))
                    value = GetBaseUrl(context.Request.Url.GetLeftPart(UriPartial.Path)) + value.Substring(1);

                response.Headers.Add(name, value);
            }

            var output = response.OutputStream;
            if (context.Request.HttpMethod == "HEAD" || code == 204 || code == 304 || (code >= 100 && code < 200))
                return;

            if (chunked)
            {
                long size;
                while ((size = Convert.ToInt64((await ReadLine()).Split(';')[0].Trim(), 16)) > 0)
                {
                    await CopyBody(output, size);
                    await ReadLine();
                }
                while ((await ReadLine()).Length > 0)
                {
                }
            }
            else if (contentLength >= 0)
            {
                response.ContentLength64 = contentLength;
                await CopyBody(output, contentLength);
            }
            else
            {
                // Without a length the body runs until the device closes the connection.
                await CopyBody(output, long.MaxValue);
                close = true;
            }

            if (close)
                _channel.Close();
        }

        private async Task CopyBody(Stream output, long count)
        {
            while (count > 0)
            {
                if (_start == _end && !await Fill())
                {
                    if (count == long.MaxValue)
                        return;
                    throw new EndOfStreamException("The device closed the connection.");
                }

                int chunk = (int)Math.Min(count, _end - _start);
                await output.WriteAsync(_buffer.AsMemory(_start, chunk), _token);
                _start += chunk;
                if (count != long.MaxValue)
                    count -= chunk;
            }
        }

        private async Task<string> ReadLine()
        {
            var line = new StringBuilder();
            while (true)
            {
                if (_start == _end && !await Fill())
                    throw new EndOfStreamException("The device closed the connection.");

                char c = (char)_buffer[_start++];
                if (c == '\n')
                    return line.ToString().TrimEnd('\r');
                line.Append(c);
            }
        }

        private async Task<bool> Fill()
        {
            _start = 0;
            _end = await _channel.ReadAsync(_buffer, 0, _buffer.Length);
            return _end > 0;
        }

        private static void TrySetStatus(HttpListenerResponse response, HttpStatusCode status)
        {
            try
            {
                response.StatusCode = (int)status;
            }
            catch (Exception)
            {
                // The headers have been sent already.
            }
        }
    }
}
