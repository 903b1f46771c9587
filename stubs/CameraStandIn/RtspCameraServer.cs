// Stands for a network camera's RTSP server (no camera here): serves one H.264 test stream
// (320x240, an IDR every 10 frames, 10 frames a second) on 127.0.0.1 over RTSP with RTP interleaved
// on the TCP connection, behind Digest authentication. GStreamer's RTSP server does the same for a
// run with real video.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace CameraStandIn;

public sealed class RtspCameraServer : IDisposable
{
    private const string Realm = "CameraStandIn";
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly CancellationTokenSource _stop = new();
    private readonly string _user;
    private readonly string _password;
    private readonly string _nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();

    public RtspCameraServer(string user, string password, int port = 0)
    {
        _user = user;
        _password = password;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptLoopAsync();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public string StreamUri => $"rtsp://127.0.0.1:{Port}/main";

    public static byte[] Sps { get; } = BuildSps();

    public static byte[] Pps { get; } = [0x68, 0xCE, 0x38, 0x80];

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }

    private async Task AcceptLoopAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stop.Token);
            }
            catch (Exception)
            {
                return;
            }

            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var connection = client;
        var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var writeLock = new SemaphoreSlim(1);
        CancellationTokenSource playing = null;
        try
        {
            while (!_stop.IsCancellationRequested)
            {
                var requestLine = await reader.ReadLineAsync(_stop.Token);
                if (requestLine is null) break;
                if (requestLine.Length == 0) continue;
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                while (await reader.ReadLineAsync(_stop.Token) is { Length: > 0 } line)
                {
                    var parts = line.Split(':', 2);
                    headers[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : "";
                }

                var method = requestLine.Split(' ')[0];
                var uri = requestLine.Split(' ')[1];
                var reply = new StringBuilder();
                var body = "";
                if (method != "OPTIONS" && !Authorized(method, headers))
                {
                    reply.Append("RTSP/1.0 401 Unauthorized\r\n");
                    reply.Append($"WWW-Authenticate: Digest realm=\"{Realm}\", nonce=\"{_nonce}\"\r\n");
                }
                else
                {
                    reply.Append("RTSP/1.0 200 OK\r\n");
                    switch (method)
                    {
                        case "OPTIONS":
                            reply.Append("Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n");
                            break;
                        case "DESCRIBE":
                            body = "v=0\r\no=- 0 0 IN IP4 127.0.0.1\r\ns=CameraStandIn\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                                   "a=rtpmap:96 H264/90000\r\n" +
                                   $"a=fmtp:96 packetization-mode=1;sprop-parameter-sets={Convert.ToBase64String(Sps)},{Convert.ToBase64String(Pps)}\r\n" +
                                   "a=control:track1\r\n";
                            reply.Append($"Content-Base: {uri.TrimEnd('/')}/\r\nContent-Type: application/sdp\r\nContent-Length: {Encoding.ASCII.GetByteCount(body)}\r\n");
                            break;
                        case "SETUP":
                            reply.Append("Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\nSession: 12345678;timeout=60\r\n");
                            break;
                        case "PLAY":
                            playing ??= CancellationTokenSource.CreateLinkedTokenSource(_stop.Token);
                            _ = SendVideoAsync(stream, writeLock, playing.Token);
                            break;
                        case "TEARDOWN":
                            playing?.Cancel();
                            break;
                    }
                }

                reply.Append($"CSeq: {headers.GetValueOrDefault("CSeq")}\r\n\r\n").Append(body);
                await writeLock.WaitAsync();
                try
                {
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(reply.ToString()));
                }
                finally
                {
                    writeLock.Release();
                }

                if (method == "TEARDOWN") break;
            }
        }
        catch (Exception)
        {
            // The client went away.
        }
        finally
        {
            playing?.Cancel();
        }
    }

    private bool Authorized(string method, Dictionary<string, string> headers)
    {
        if (!headers.TryGetValue("Authorization", out var authorization)) return false;
        string Param(string name)
        {
            var index = authorization.IndexOf(name + "=\"", StringComparison.Ordinal);
            return index < 0 ? "" : authorization[(index + name.Length + 2)..authorization.IndexOf('"', index + name.Length + 2)];
        }

        var ha1 = Md5($"{_user}:{Realm}:{_password}");
        var ha2 = Md5($"{method}:{Param("uri")}");
        return Param("username") == _user && Param("response") == Md5($"{ha1}:{_nonce}:{ha2}");
    }

    private static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

    private static async Task SendVideoAsync(Stream stream, SemaphoreSlim writeLock, CancellationToken cancellationToken)
    {
        ushort sequence = 0;
        try
        {
            for (var frame = 0; !cancellationToken.IsCancellationRequested; frame++)
            {
                var timestamp = (uint)(frame * 9000);
                var nal = frame % 10 == 0 ? Slice(0x65, 2500) : Slice(0x41, 300);
                var packets = new List<(byte[] Payload, bool Marker)>();
                if (nal.Length <= 1200)
                {
                    packets.Add((nal, true));
                }
                else
                {
                    for (var offset = 1; offset < nal.Length; offset += 1200)
                    {
                        var count = Math.Min(1200, nal.Length - offset);
                        var last = offset + count >= nal.Length;
                        var fu = new byte[2 + count];
                        fu[0] = (byte)(nal[0] & 0xE0 | 28);
                        fu[1] = (byte)((offset == 1 ? 0x80 : 0) | (last ? 0x40 : 0) | nal[0] & 0x1F);
                        Array.Copy(nal, offset, fu, 2, count);
                        packets.Add((fu, last));
                    }
                }

                await writeLock.WaitAsync(cancellationToken);
                try
                {
                    foreach (var (payload, marker) in packets)
                    {
                        var rtp = new byte[4 + 12 + payload.Length];
                        rtp[0] = (byte)'$';
                        rtp[1] = 0;
                        rtp[2] = (byte)((12 + payload.Length) >> 8);
                        rtp[3] = (byte)(12 + payload.Length);
                        rtp[4] = 0x80;
                        rtp[5] = (byte)((marker ? 0x80 : 0) | 96);
                        rtp[6] = (byte)(sequence >> 8);
                        rtp[7] = (byte)sequence++;
                        rtp[8] = (byte)(timestamp >> 24);
                        rtp[9] = (byte)(timestamp >> 16);
                        rtp[10] = (byte)(timestamp >> 8);
                        rtp[11] = (byte)timestamp;
                        rtp[15] = 1;
                        payload.CopyTo(rtp, 16);
                        await stream.WriteAsync(rtp, cancellationToken);
                    }
                }
                finally
                {
                    writeLock.Release();
                }

                await Task.Delay(100, cancellationToken);
            }
        }
        catch (Exception)
        {
            // Stopped or the client went away.
        }
    }

    private static byte[] Slice(byte header, int length)
    {
        var nal = new byte[length];
        Array.Fill(nal, (byte)0xAB);
        nal[0] = header;
        return nal;
    }

    private static byte[] BuildSps()
    {
        // Baseline profile, level 3.0, 320x240 (20x15 macroblocks), pic_order_cnt_type 2, no VUI.
        var bits = new List<int>();
        void U(int value, int count) { for (var i = count - 1; i >= 0; i--) bits.Add(value >> i & 1); }
        void Ue(int value) { var v = value + 1; var n = (int)Math.Log2(v); U(0, n); U(v, n + 1); }
        U(66, 8); U(0xC0, 8); U(30, 8);
        Ue(0); Ue(0); Ue(2); Ue(1); U(0, 1); Ue(19); Ue(14); U(1, 1); U(1, 1); U(0, 1); U(0, 1); U(1, 1);
        while (bits.Count % 8 != 0) bits.Add(0);
        var sps = new byte[1 + bits.Count / 8];
        sps[0] = 0x67;
        for (var i = 0; i < bits.Count; i++) sps[1 + i / 8] |= (byte)(bits[i] << (7 - i % 8));
        return sps;
    }
}
