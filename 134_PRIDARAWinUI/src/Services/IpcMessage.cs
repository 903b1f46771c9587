/*
 * Models an IPC message as a kind plus string arguments; the JSON output carries the arguments as
 * UTF-8 bytes under "args" rather than as text.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace PRIDARA.WinUI.Services;

internal record IpcMessage
{
    [JsonPropertyName("kind")]
    public required string Kind { get; init; }

    [JsonIgnore]
    public string[] Args { get; init; } = [];

    /// <summary>
    /// System.Text.Json writes each byte[] as base64, so the argument "hi" becomes bytes 68 69 and
    /// then "aGk=".
    /// </summary>
    [JsonPropertyName("args")]
    public byte[][] RawBytes => [.. Args.Select(x => EncodeString(x))];

    internal static byte[] EncodeString(string payload)
    {
        return Encoding.UTF8.GetBytes(payload);
    }
}
