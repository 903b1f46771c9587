/*
 * Listens for search-all messages on the internal message bus while the host runs and answers each
 * one with combined search results. ExecuteAsync subscribes once and returns at once, keeping the
 * subscription in a composite disposable that is cleared when the stopping token fires. Each
 * message passes an authorization step; HandleInternalAsync then runs the search and replies on
 * the message's connection, and failures go to ErrorHandler, which logs them and replies with an
 * unauthorized or a generic error.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.SignalingService.Common.Utils;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Search;
using Dratavo.Mellerex.Share.Utils.TaskHelper;

namespace Dratavo.Mellerex.SearchService.Implementation.Services;

public class SearchMessageHandler(
    IInternalMessagesService internalMessagesService,
    Dratavo.Mellerex.SearchService.Interfaces.ISearchService searchService,
    ILogger<SearchMessageHandler> logger)
    : BackgroundService
{
    /// <summary>
    /// Holds every subscription made here; clearing it ends message handling.
    /// </summary>
    private readonly CompositeDisposable _disposable = new();

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        SubscribeToMessages();
        stoppingToken.Register(_disposable.Clear);
        return Task.CompletedTask;
    }
    
    private void SubscribeToMessages()
    {
        _disposable.Add(
            internalMessagesService.On<SearchAllMessage>()
                .Authorize(message => message.Connection, HandleSearchAll)
                .SubscribeAsyncConcurrent(h => h.ExecuteSafeAsync(HandleInternalAsync, ErrorHandler))
        );
    }

    
    private async Task HandleInternalAsync(ConnectionMessage<SearchAllMessage> request)
    {
        var connection = request.Connection;
        var body = request.Message.Body;
        // The connection's user id becomes the caller id, which the participant search excludes
        // from its results; a connection without a user id throws here before any search runs.
        var response = await searchService.Search(
            connection.UserId!.Value,
            body.SearchText,
            body.Filters,
            body.Take,
            body.Skip);
        await connection.Reply(request.Message, new SearchAllResponse { SearchResults = response });
    }
    
    private async Task ErrorHandler<T>(ConnectionMessage<T> request, Exception exception)
        where T : RequestBody
    {
        logger.LogError(exception, "Error on {ClassName}", nameof(SearchMessageHandler));
        if (exception is UnauthorizedAccessException)
            await request.Connection.ReplyUnauthorized(request.Message);
        else
            await request.Connection.ReplyError(request.Message);
    }
    
    /// <summary>
    /// Given to Authorize as its callback. It sends a new UnauthorizedAccessException through
    /// ErrorHandler, so the sender gets an unauthorized reply and an error is logged.
    /// </summary>
    private async Task HandleSearchAll<T>(ConnectionMessage<T> message)
        where T : RequestBody
    {
        await ErrorHandler(message, new UnauthorizedAccessException());
    }
}
