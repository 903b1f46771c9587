/*
 * Rewrites the location topic's value list from the context: the current position first, then each
 * historical position, each as a t/v/ls object. When neither source yields any position, a single
 * placeholder entry with an error marker is written.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;
using Dratavo.DorriRo.LocationService.Framework.Core.LiveView;
using Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView.Payload;

internal class PositionReplaceStrategy : PositionUpdateStrategy
{
    public PositionReplaceStrategy(InspectionContext context)
        : base(context)
    {
    }

    protected override bool CanUpdate => base.CanUpdate && Context.Device.ValueListPropertyName != string.Empty;

    protected override void Update(JsonArray topicList)
    {
        var elements = new JsonArray();

        foreach (var (time, value, locationId) in GetPositions())
        {
            elements.Add(new JsonObject(GetPositionProperties(time, value, locationId)));
        }

        if (elements.Count == 0)
        {
            // Without positions, the current time style uses the style's time, and otherwise the
            // start of the window: a window size of 5 gives -300.
            var time = Context.Style.TimeStyle == LiveViewTimeStyle.Current ? Context.Style.Time : -Context.Device.WindowSize * 60;
            elements.Add(new JsonObject(GetPositionProperties(time, string.Empty, Context.FloorId)));
        }

        topicList[Context.Device.LocationTopicIndex]![Context.Device.ValueListPropertyName!] = elements;
    }

    /// <summary>
    /// The current position contributes its LocationId, while historical positions contribute their
    /// FloorId as the location.
    /// </summary>
    private IEnumerable<(int, string, Guid)> GetPositions()
    {
        if (Context.Position != null)
        {
            yield return (Context.Position.GetTime(Context.GetUtcNow()), Context.Position.GetTopicValue(), Context.Position.LocationId);
        }

        if (Context.HistoricalPositions == null)
        {
            yield break;
        }

        foreach (var position in Context.HistoricalPositions)
        {
            yield return (position.GetTime(Context.GetUtcNow()), position.GetTopicValue(), position.FloorId);
        }
    }
}
