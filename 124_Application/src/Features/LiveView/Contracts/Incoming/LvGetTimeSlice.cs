/*
 * Defines the incoming time-slice request, which carries a style string and a time, and a parser
 * that reads an integer time and a display flag out of that comma-separated style.
 */
using System.Text.Json.Serialization;

namespace Application.Features.LiveView.Contracts.Incoming;

public record LvGetTimeSlice : LvMessage
{
    [JsonPropertyName("style")]
    public required string Style { get; set; }
    
    [JsonPropertyName("time")]
    public long Time { get; set; }
}

internal sealed record StyleParser
{
    public int Time { get; init; }
    public bool Display { get; init; }
    
    private StyleParser(int time, bool display)
    {
        Time = time;
        Display = display;
    }

    /// <summary>
    /// Fails unless the style has exactly three comma-separated parts and the first parses as an
    /// int; the third part is never read, so "5,disp,x" yields Time 5 and Display true.
    /// </summary>
    public static bool TryParse(string style, out StyleParser styleParser)
    {
        // Assigned before any check, so callers get a zero-time, non-display instance even when
        // parsing fails.
        styleParser = new StyleParser(0, false);
        
        var parts = style.Split(',');
        if (parts.Length != 3)
            return false;

        if (!int.TryParse(parts[0], out var time))
            return false;

        styleParser = new StyleParser(time, parts[1] == "disp");
        return true;
    }
}
