/*
 * A JSON width and height pair whose ToString gives text such as "Width: 1920, Height: 1080".
 * Mp4Container is a plain holder for a byte buffer, its video encoding and an integer container
 * id.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

public class VideoResolution
{
    [JsonPropertyName("w")]
    public int Width { get; set; }

    [JsonPropertyName("h")]
    public int Height { get; set; }

    public override string ToString()
    {
        return $"{nameof(Width)}: {Width}, {nameof(Height)}: {Height}";
    }
}

public class Mp4Container
{
    public Mp4Container(byte[] data, VideoFrameEncoding encoding, int containerId)
    {
        Encoding = encoding;
        // Stores the caller's array reference, so later changes the caller makes to that array
        // show through Data.
        Data = data;
        ContainerId = containerId;
    }

    public VideoFrameEncoding Encoding { get; set; }

    public byte[] Data { get; set; }

    public int ContainerId { get; set; }
}
