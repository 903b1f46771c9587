/*
 * Removes the whole location topic entry from the topic list, so the payload carries no location
 * topic at all.
 */
using System.Text.Json.Nodes;

namespace Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView.Payload;

internal class PositionRemoveStrategy : PositionUpdateStrategy
{
    public PositionRemoveStrategy(InspectionContext context)
        : base(context)
    {
    }

    protected override void Update(JsonArray topicList)
    {
        topicList.RemoveAt(Context.Device.LocationTopicIndex);
    }
}
