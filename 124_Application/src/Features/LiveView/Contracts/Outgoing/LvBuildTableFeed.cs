/*
 * Builds a feed of type BuildTableFeed that uses the all-devices style and always includes the
 * device name.
 */
using System.Collections.Generic;
using Application.Features.LiveView.Contracts.Primitives;

namespace Application.Features.LiveView.Contracts.Outgoing;

public record LvBuildTableFeed : LvFeed
{
    public LvBuildTableFeed(SessionId sessionId, List<TopicOut> data, int windowSizeMinutes)
        : base(sessionId, STYLE_0_ALL_DEV, data, windowSizeMinutes, true)
    {
        Type = "BuildTableFeed";
    }
}
