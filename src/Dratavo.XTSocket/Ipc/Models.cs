using Dratavo.XTSocket.Common.Error;
using Newtonsoft.Json;

namespace Dratavo.XTSocket.Ipc.Models;

public class Request
{
    public Request()
    {
    }

    public Request(string key) => this.key = key;

    public string key { get; set; }
}

/// <summary>
/// One key's answer: value is the text the producer sent (a string as it is, any other value as JSON).
/// </summary>
public class XTSResponse
{
    public string key { get; set; }
    public string value { get; set; }
    public string error { get; set; }
    public XTSStatus status { get; set; }

    /// <summary>The value as a number (int when it fits, else long or double), bool or string.</summary>
    public object GetValue()
    {
        if (value == null)
        {
            return null;
        }

        if (long.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var number))
        {
            return number is >= int.MinValue and <= int.MaxValue ? (object)(int)number : number;
        }

        if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var real))
        {
            return real;
        }

        if (bool.TryParse(value, out var flag))
        {
            return flag;
        }

        // JSON lists and objects come back as JArray/JObject (078's smart battery reads a JArray).
        if (value.StartsWith('[') || value.StartsWith('{'))
        {
            try
            {
                return Newtonsoft.Json.Linq.JToken.Parse(value);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
            }
        }

        return value;
    }
}

/// <summary>What a producer socket says about itself when discovered.</summary>
public class Socket
{
    public string ProgramId { get; set; }
    public string Host { get; set; }
    public string Type { get; set; }
    public string SchemaJson { get; set; }

    public string GetSchema() => SchemaJson ?? "[]";
}

/// <summary>A producer's program id (its socket name), the OS/host it targets and the kind of data it serves.</summary>
public record SocketConfig(string ProgramId, string Host, string Type);

/// <summary>One frame on the wire: a 4-byte big-endian length, then this object as UTF-8 JSON.</summary>
internal class Frame
{
    // hello, welcome, info, req, resp, evt, msg, sub, unsub
    public string t { get; set; }
    public long id { get; set; }
    public string from { get; set; }
    public int pid { get; set; }
    public List<string> keys { get; set; }
    public Dictionary<string, XTSResponse> data { get; set; }
    public string message { get; set; }
    public Socket socket { get; set; }

    public byte[] ToBytes()
    {
        var body = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
        var bytes = new byte[body.Length + 4];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(bytes, body.Length);
        body.CopyTo(bytes, 4);
        return bytes;
    }

    public static async Task<Frame> ReadAsync(Common.SocketLayer.Interfaces.ISocket socket, CancellationToken token)
    {
        var header = new byte[4];
        if (!await ReadExactly(socket, header, token))
        {
            return null;
        }

        var length = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(header);
        if (length <= 0 || length > 16 * 1024 * 1024)
        {
            return null;
        }

        var body = new byte[length];
        if (!await ReadExactly(socket, body, token))
        {
            return null;
        }

        return JsonConvert.DeserializeObject<Frame>(System.Text.Encoding.UTF8.GetString(body));
    }

    private static async Task<bool> ReadExactly(Common.SocketLayer.Interfaces.ISocket socket, byte[] buffer, CancellationToken token)
    {
        var read = 0;
        while (read < buffer.Length)
        {
            var bytesRead = await socket.ReadAsync(buffer, read, buffer.Length - read, token).ConfigureAwait(false);
            if (bytesRead <= 0)
            {
                return false;
            }

            read += bytesRead;
        }

        return true;
    }
}
