// Stands for the SharpRTSPClient package (not served): an RTSP client over TCP. Connect opens the
// connection and runs OPTIONS, DESCRIBE (with Digest or Basic authentication on 401), SETUP of the
// video track with RTP interleaved on the same connection; Play sends PLAY, after which RTP
// packets are depacketised (H.264, JPEG) and raised as ReceivedVideoData.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using SharpRTSPClient.Events;
using SharpRTSPClient.Logging;
using SharpRTSPClient.Payloads;

namespace SharpRTSPClient
{
    public sealed class RtspClient : IDisposable
    {
        private readonly object _sendLock = new();
        private readonly Dictionary<int, TaskCompletionSource<RtspResponse>> _pending = new();
        private TcpClient _tcpClient;
        private Stream _stream;
        private Uri _uri;
        private string _userName;
        private string _password;
        private string _authorizationHeader;
        private string _session;
        private int _cseq;
        private volatile bool _finished;
        private H264Payload _h264;
        private JpegPayload _jpeg;
        private int _videoChannel = -1;

        public bool AutoPlay { get; set; } = true;

        public event EventHandler<NewStreamEventArgs> NewVideoStream;
        public event EventHandler<NewStreamEventArgs> NewAudioStream;
        public event EventHandler<SimpleDataEventArgs> ReceivedVideoData;
        public event EventHandler<SimpleDataEventArgs> ReceivedAudioData;
        public event EventHandler<StoppedEventArgs> Stopped;
        public event EventHandler SetupMessageCompleted;

        public void Connect(Uri uri, RtpTransport rtpTransport, string userName = null, string password = null)
        {
            _uri = uri;
            _userName = userName;
            _password = password;
            try
            {
                _tcpClient = new TcpClient();
                _tcpClient.Connect(uri.Host, uri.IsDefaultPort || uri.Port < 0 ? 554 : uri.Port);
                _stream = _tcpClient.GetStream();
            }
            catch (SocketException exception)
            {
                Log.Error("Could not connect to " + uri, exception);
                _finished = true;
                return;
            }

            _ = Task.Run(ReadLoopAsync);
            _ = Task.Run(SetUpAsync);
        }

        public bool StreamingFinished() => _finished;

        public void Play()
        {
            _ = SendRequestAsync("PLAY", _uri.ToString(), "Range: npt=0.000-\r\n");
        }

        public void Stop()
        {
            if (_finished) return;
            try
            {
                if (_session is not null) SendRequestAsync("TEARDOWN", _uri.ToString(), "").Wait(1000);
            }
            catch (Exception exception)
            {
                Log.Debug("TEARDOWN failed", exception);
            }

            Close(StoppedReason.Requested);
        }

        public void Dispose() => Stop();

        private async Task SetUpAsync()
        {
            try
            {
                await SendRequestAsync("OPTIONS", _uri.ToString(), "");
                var describe = await SendRequestAsync("DESCRIBE", _uri.ToString(), "Accept: application/sdp\r\n");
                if (describe.Status == 401)
                {
                    Close(StoppedReason.AuthenticationFailed);
                    return;
                }

                if (describe.Status != 200) throw new IOException("DESCRIBE failed with " + describe.Status);

                var baseUri = describe.Headers.TryGetValue("content-base", out var contentBase) ? new Uri(contentBase) : _uri;
                var (control, streamType, configuration) = ParseVideoMedia(describe.Body);
                if (streamType is null) throw new IOException("No video stream in session description");

                NewVideoStream?.Invoke(this, new NewStreamEventArgs(streamType, configuration));
                if (streamType == "H264") _h264 = new H264Payload();
                if (streamType == "JPEG") _jpeg = new JpegPayload();

                var trackUri = control is null || control == "*" ? baseUri.ToString()
                    : control.StartsWith("rtsp", StringComparison.OrdinalIgnoreCase) ? control
                    : baseUri.ToString().TrimEnd('/') + "/" + control;
                _videoChannel = 0;
                var setup = await SendRequestAsync("SETUP", trackUri, "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n");
                if (setup.Status != 200) throw new IOException("SETUP failed with " + setup.Status);
                if (setup.Headers.TryGetValue("session", out var session)) _session = session.Split(';')[0].Trim();

                SetupMessageCompleted?.Invoke(this, EventArgs.Empty);
                if (AutoPlay) Play();
            }
            catch (Exception exception)
            {
                Log.Error("RTSP setup failed", exception);
                Close(StoppedReason.ConnectionFailed);
            }
        }

        private static (string Control, string StreamType, IStreamConfigurationData Configuration) ParseVideoMedia(string sdp)
        {
            string control = null, streamType = null, payloadType = null;
            IStreamConfigurationData configuration = null;
            var inVideo = false;
            foreach (var rawLine in sdp.Split('\n'))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("m=", StringComparison.Ordinal))
                {
                    if (streamType is not null) break;
                    inVideo = line.StartsWith("m=video", StringComparison.Ordinal);
                    if (inVideo)
                    {
                        payloadType = line.Split(' ').ElementAtOrDefault(3);
                        if (payloadType == "26") streamType = "JPEG";
                    }
                    continue;
                }

                if (!inVideo) continue;
                if (line.StartsWith("a=control:", StringComparison.Ordinal)) control = line["a=control:".Length..];
                else if (line.StartsWith("a=rtpmap:" + payloadType + " ", StringComparison.Ordinal))
                {
                    var encoding = line.Split(' ')[1].Split('/')[0].ToUpperInvariant();
                    streamType = encoding == "JPEG" ? "JPEG" : encoding;
                }
                else if (line.StartsWith("a=fmtp:" + payloadType + " ", StringComparison.Ordinal))
                {
                    var sets = line.Split(';', ' ').Select(p => p.Trim())
                        .FirstOrDefault(p => p.StartsWith("sprop-parameter-sets=", StringComparison.Ordinal));
                    if (sets is not null)
                    {
                        var parts = sets["sprop-parameter-sets=".Length..].Split(',');
                        configuration = new H264StreamConfigurationData
                        {
                            Sps = Convert.FromBase64String(parts[0]),
                            Pps = parts.Length > 1 ? Convert.FromBase64String(parts[1]) : []
                        };
                    }
                }
            }

            return (control, streamType, configuration);
        }

        private async Task<RtspResponse> SendRequestAsync(string method, string uri, string headers, bool retried = false)
        {
            int cseq;
            var completion = new TaskCompletionSource<RtspResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_sendLock)
            {
                cseq = ++_cseq;
                _pending[cseq] = completion;
                var request = new StringBuilder();
                request.Append(method).Append(' ').Append(uri).Append(" RTSP/1.0\r\n");
                request.Append("CSeq: ").Append(cseq).Append("\r\n");
                request.Append("User-Agent: SharpRTSPClient\r\n");
                if (_session is not null) request.Append("Session: ").Append(_session).Append("\r\n");
                if (_authorizationHeader is not null) request.Append("Authorization: ").Append(Authorization(method, uri)).Append("\r\n");
                request.Append(headers).Append("\r\n");
                var bytes = Encoding.ASCII.GetBytes(request.ToString());
                _stream.Write(bytes, 0, bytes.Length);
            }

            var response = await completion.Task.WaitAsync(TimeSpan.FromSeconds(10));
            if (response.Status == 401 && !retried && _userName is not null &&
                response.Headers.TryGetValue("www-authenticate", out var challenge))
            {
                _authorizationHeader = challenge;
                return await SendRequestAsync(method, uri, headers, retried: true);
            }

            return response;
        }

        private string Authorization(string method, string uri)
        {
            if (_authorizationHeader.StartsWith("Basic", StringComparison.OrdinalIgnoreCase))
            {
                return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_userName + ":" + _password));
            }

            string Param(string name)
            {
                var index = _authorizationHeader.IndexOf(name + "=\"", StringComparison.OrdinalIgnoreCase);
                if (index < 0) return "";
                index += name.Length + 2;
                return _authorizationHeader[index.._authorizationHeader.IndexOf('"', index)];
            }

            var realm = Param("realm");
            var nonce = Param("nonce");
            var ha1 = Md5($"{_userName}:{realm}:{_password}");
            var ha2 = Md5($"{method}:{uri}");
            var response = Md5($"{ha1}:{nonce}:{ha2}");
            return $"Digest username=\"{_userName}\", realm=\"{realm}\", nonce=\"{nonce}\", uri=\"{uri}\", response=\"{response}\"";
        }

        private static string Md5(string text) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        private async Task ReadLoopAsync()
        {
            try
            {
                while (!_finished)
                {
                    var first = await ReadByteAsync();
                    if (first == '$')
                    {
                        var header = await ReadExactAsync(3);
                        var packet = await ReadExactAsync(header[1] << 8 | header[2]);
                        if (header[0] == _videoChannel) OnRtpPacket(packet);
                        continue;
                    }

                    var lineBuilder = new StringBuilder().Append((char)first);
                    var lines = new List<string>();
                    while (true)
                    {
                        var nextByte = await ReadByteAsync();
                        if (nextByte == '\n')
                        {
                            var line = lineBuilder.ToString().TrimEnd('\r');
                            lineBuilder.Clear();
                            if (line.Length == 0) break;
                            lines.Add(line);
                        }
                        else
                        {
                            lineBuilder.Append((char)nextByte);
                        }
                    }

                    var headers = lines.Skip(1).Select(l => l.Split(':', 2))
                        .Where(p => p.Length == 2)
                        .GroupBy(p => p[0].Trim().ToLowerInvariant())
                        .ToDictionary(g => g.Key, g => g.First()[1].Trim());
                    var body = headers.TryGetValue("content-length", out var length)
                        ? Encoding.UTF8.GetString(await ReadExactAsync(int.Parse(length, System.Globalization.CultureInfo.InvariantCulture)))
                        : "";
                    var response = new RtspResponse(int.Parse(lines[0].Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture), headers, body);
                    if (headers.TryGetValue("cseq", out var cseqText) && int.TryParse(cseqText, out var cseq))
                    {
                        TaskCompletionSource<RtspResponse> completion;
                        lock (_sendLock)
                        {
                            _pending.Remove(cseq, out completion);
                        }

                        completion?.TrySetResult(response);
                    }
                }
            }
            catch (Exception exception)
            {
                if (!_finished)
                {
                    Log.Debug("RTSP connection closed", exception);
                    Close(StoppedReason.ConnectionLost);
                }
            }
        }

        private void OnRtpPacket(byte[] packet)
        {
            if (packet.Length < 12) return;
            var marker = (packet[1] & 0x80) != 0;
            var offset = 12 + (packet[0] & 0x0F) * 4;
            if ((packet[0] & 0x10) != 0 && packet.Length >= offset + 4)
            {
                offset += 4 + (packet[offset + 2] << 8 | packet[offset + 3]) * 4;
            }

            var padding = (packet[0] & 0x20) != 0 ? packet[^1] : 0;
            if (offset > packet.Length - padding) return;
            var payload = packet.AsSpan(offset, packet.Length - padding - offset);
            var frames = _h264 is not null ? _h264.ProcessPacket(payload, marker) : _jpeg?.ProcessPacket(payload, marker);
            if (frames is not null)
            {
                ReceivedVideoData?.Invoke(this, new SimpleDataEventArgs(frames, DateTime.UtcNow));
            }
        }

        private async Task<int> ReadByteAsync()
        {
            var buffer = await ReadExactAsync(1);
            return buffer[0];
        }

        private async Task<byte[]> ReadExactAsync(int count)
        {
            var buffer = new byte[count];
            await _stream.ReadExactlyAsync(buffer);
            return buffer;
        }

        private void Close(StoppedReason reason)
        {
            if (_finished) return;
            _finished = true;
            _tcpClient?.Close();
            lock (_sendLock)
            {
                foreach (var completion in _pending.Values) completion.TrySetException(new IOException("Connection closed"));
                _pending.Clear();
            }

            Stopped?.Invoke(this, new StoppedEventArgs(reason));
        }

        private sealed record RtspResponse(int Status, Dictionary<string, string> Headers, string Body);
    }
}
