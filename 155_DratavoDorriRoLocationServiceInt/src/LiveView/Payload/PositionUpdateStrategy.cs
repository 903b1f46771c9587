/*
 * Base for the three rewrites of a device's live view payload. ChooseStrategy picks remove, merge
 * or replace from the inspection context, and GetUpdatedPayload hands the "tLst" topic list of the
 * payload's first element to the chosen Update. It returns the modified array, or the original
 * Device.Json when the strategy cannot apply or JsonArray.Create yields null.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Dratavo.DorriRo.LocationService.Framework.Core.LiveView;
using Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView.Payload;

internal abstract class PositionUpdateStrategy
{
    protected InspectionContext Context { get; }

    protected PositionUpdateStrategy(InspectionContext context)
    {
        Context = context;
    }

    protected abstract void Update(JsonArray topicList);

    protected virtual bool CanUpdate => Context.Device.HasLocationTopic;

    public object GetUpdatedPayload()
    {
        if (!CanUpdate)
        {
            return Context.Device.Json;
        }

        if (JsonArray.Create(Context.Device.Json) is not { } result)
        {
            return Context.Device.Json;
        }

        // The payload must have a first element with a "tLst" array; Update edits that list in
        // place inside result.
        var tLst = result[0]!["tLst"]!.AsArray();

        Update(tLst);
        return result;
    }

    public static PositionUpdateStrategy ChooseStrategy(InspectionContext context)
    {
        // Order matters: a significant change removes the topic first; a specified time style
        // merges when there is no floor filter or history exists; everything else is replaced. For
        // example, a specified style with a floor set but no history falls through to replace.
        if (context.Style.IsCurrentSignificantChange)
        {
            return new PositionRemoveStrategy(context);
        }

        if (context.Style.TimeStyle == LiveViewTimeStyle.Specified && (context.FloorId == Guid.Empty || context.HistoricalPositions is { Count: > 0 }))
        {
            return new PositionMergeStrategy(context);
        }

        return new PositionReplaceStrategy(context);
    }

    protected static IEnumerable<KeyValuePair<string, JsonNode?>> GetPositionProperties(int time, string value, Guid locationId)
    {
        yield return new KeyValuePair<string, JsonNode?>("t", time);
        // An empty value becomes an "err" entry with code 20 instead of "v", and each entry always
        // carries "t" and "ls".
        yield return value == string.Empty ? new KeyValuePair<string, JsonNode?>("err", (short)20) : new KeyValuePair<string, JsonNode?>("v", value);
        yield return new KeyValuePair<string, JsonNode?>("ls", locationId);
    }
}
