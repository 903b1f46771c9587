/*
 * Parses a comma-separated style string of three parts (time, topic, time mode) into a record of
 * relative time, topic set and time style. It exposes checks for validity, current-only and
 * current significant-change styles, and malformed input yields the shared Invalid instance.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Core.LiveView;

public record LiveViewMessageStyle(int Time, LiveViewTopics Topics, LiveViewTimeStyle TimeStyle)
{
    public static readonly LiveViewMessageStyle Invalid = new(int.MinValue, LiveViewTopics.None, LiveViewTimeStyle.None);

    public const string CurrentSignificantChange = "0,sdisp,dev";

    public static LiveViewMessageStyle Parse(string style)
    {
        var parts = style.Split(',');
        // Any part count other than three, e.g. "0,sdisp" or "0,sdisp,dev,x", is rejected before
        // the topic is read.
        if (parts.Length != 3)
        {
            return Invalid;
        }

        // Topic matching ignores case; an unknown topic gives None, which makes IsValid false even
        // though a record is still returned.
        var topics = parts[1].ToLowerInvariant() switch
        {
            "sdisp" => LiveViewTopics.SignificantChange,
            "disp" => LiveViewTopics.Display,
            "all" => LiveViewTopics.All,
            _ => LiveViewTopics.None
        };

        // Unlike the topic, the time token "all" is matched case-sensitively, and it wins
        // regardless of the third part.
        if (parts[0] is "all")
        {
            return new LiveViewMessageStyle(int.MaxValue, topics, LiveViewTimeStyle.AllRecords);
        }

        if (int.TryParse(parts[0], out var time))
        {
            // Example: "0,sdisp,dev" gives Current, while "0,sdisp,all" and "-60,disp,dev" give
            // AllRecords.
            var timeStyle = time is 0 && parts[2] is not "all" ? LiveViewTimeStyle.Current : LiveViewTimeStyle.AllRecords;
            return new LiveViewMessageStyle(time, topics, timeStyle);
        }

        return Invalid;
    }

    public bool IsCurrent => TimeStyle is LiveViewTimeStyle.Current;

    public bool IsValid => TimeStyle is not LiveViewTimeStyle.None && Topics is not LiveViewTopics.None;

    public bool IsCurrentSignificantChange => IsCurrent && Topics is LiveViewTopics.SignificantChange;
}
