/*
 * Builds a status snapshot of the active live-view sessions and writes it over the Pridara
 * connection as an IPC message of kind "live_view_msg". The handler joins the data store's active
 * sessions to their session infos by session id and drops any session that has no info. It turns
 * each remaining pair into a LiveViewStatusMessage with a name, a paused or live status, a start
 * time, topic counts by kind and a fence flag.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Incoming;
using Application.Features.LiveView.Contracts.Primitives;

using MediatR;

namespace Application.Core.PridaraBus;

public record LiveViewStatusCommand : IRequest;

/// <summary>
/// One row of the message's Data; StartTime holds preformatted text, not a time value.
/// </summary>
internal record LiveViewStatusMessage
{
    public required string Name { get; init; }
    public required int Type { get; init; }
    public required int Id { get; set; }
    public required string Status { get; set; }
    public required string StartTime { get; set; }
    public required int StdTopics { get; init; }
    public required int CustomTopics { get; init; }
    public required int SharedTopics { get; init; }
    public required bool IsOutsideFence { get; set; }
}

internal class LiveViewStatusCommandHandler(IPridaraConnection pipe, ILiveViewDataStore dataStore)
    : IRequestHandler<LiveViewStatusCommand>
{
    private readonly IPridaraConnection _pipe = pipe;
    private readonly ILiveViewDataStore _dataStore = dataStore;

    public async Task Handle(LiveViewStatusCommand request, CancellationToken cancellationToken)
    {
        var infos = _dataStore.GetActiveSessionInfos();

        // The LINQ query is deferred, so the store is read and the fence check runs only when Data
        // is enumerated. Each session takes the first info whose id matches it. "hh:mm tt" gives a
        // 12-hour time, so 14:05 becomes "02:05 PM". A session with two standard topics and one
        // shared topic gets StdTopics 2, CustomTopics 0 and SharedTopics 1.
        var dtos = _dataStore.GetActiveSessions()
            .Select(session => new
            {
                session,
                info = infos.FirstOrDefault(y => y.SessionId == session.SessionId)
            })
            .Where(a => a.info != null)
            .Select(a => new LiveViewStatusMessage
            {
                Name = a.info!.ViewName ?? "N/A",
                Type = a.info.ViewType,
                Id = a.session.SessionId.Value,
                Status = a.session.Paused ? "Paused" : "Live",
                StartTime = a.info!.StartTime.ToString("hh:mm tt", System.Globalization.CultureInfo.InvariantCulture),
                StdTopics = a.session.Topics.Count(x => x.TopicId.Kind == TopicKind.STANDARD),
                CustomTopics = a.session.Topics.Count(x => x.TopicId.Kind == TopicKind.CUSTOM),
                SharedTopics = a.session.Topics.Count(x => x.TopicId.Kind == TopicKind.SHARED),
                IsOutsideFence = _dataStore.IsSessionOutsideFence(a.session.SessionId)
            });

        var message = new Core.PridaraBus.Models.IpcMessage
        {
            Kind = "live_view_msg",
            Data = dtos
        };

        await _pipe.Write(message, cancellationToken);
    }
}
