/*
 * Runs as a hosted background service that answers search-all requests arriving on the internal
 * message bus. ExecuteAsync subscribes once and ties the subscription's lifetime to the host's
 * stopping token. Each message is authorized by its connection, searched through ISearchService
 * and answered on that same connection. Rejected messages and thrown exceptions share one path,
 * which logs them and replies either unauthorized or with error code 500.
 */
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Models;
using Dratavo.DorriRo.LiveSupport.SearchService.Abstractions.Utils;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Search;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils;

namespace Dratavo.DorriRo.LiveSupport.SearchService.Implementation.Services
{
    public class SearchMessageHandler : BackgroundService
    {
        private readonly IInternalMessagesService internalMessagesService;
        private readonly ISearchService searchService;
        private readonly ILogger<SearchMessageHandler> logger;
        /// <summary>
        /// Holds the bus subscription; it is cleared when the host stops the handler.
        /// </summary>
        private readonly CompositeDisposable disposableBag = new ();

        public SearchMessageHandler(IInternalMessagesService internalMessagesService,
                                    ISearchService searchService,
                                    ILogger<SearchMessageHandler> logger)
        {
            this.internalMessagesService = internalMessagesService;
            this.searchService = searchService;
            this.logger = logger;
        }

        /// <summary>
        /// Only wires up the subscription and returns at once; stopping the host ends the
        /// subscription.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            this.Initialize();
            // CompositeDisposable.Clear disposes the subscription once stopping is requested, so
            // no new requests are picked up after shutdown begins.
            stoppingToken.Register(this.disposableBag.Clear);
            return Task.CompletedTask;
        }

        private void Initialize()
        {
            // Messages that fail the connection check go to HandleUnauthorized. The rest run
            // HandleSearchAllRequest, and any exception it throws goes to HandleException. Keeping
            // the subscription in the bag is what lets the stop callback end it.
            this.disposableBag.Add(
                this.internalMessagesService
                    .On<SearchAllRequest>()
                    .Authorize(message => message.Connection, this.HandleUnauthorized<SearchAllRequest>)
                    .SubscribeAsyncConcurrent(
                        h => h.ExecuteSafeAsync(this.HandleSearchAllRequest, this.HandleException<SearchAllRequest>)));
        }

        private async Task HandleSearchAllRequest(ConnectionMessage<SearchAllRequest> request)
        {
            var connection = request.Connection;
            var message = request.Message.Body;
            // UserId is nullable and is read with Value, which throws InvalidOperationException
            // when it is empty. The user ID becomes the caller ID, which scopes the room search
            // and is passed to the participant search as the ID to exclude.
            var searchResult = await this.searchService.Search(connection.UserId!.Value, message.SearchText, message.Filters, message.Take, message.Skip);

            await connection.Reply(request.Message, new SearchAllResponse { SearchResults = searchResult });
        }

        /// <summary>
        /// Every failure is logged first. An UnauthorizedAccessException gets an unauthorized reply
        /// to the original message, and any other exception gets an error reply with code 500.
        /// </summary>
        private async Task HandleException<T>(ConnectionMessage<T> request, Exception exception) where T : RequestBody
        {
            this.logger.LogError(exception, "Error on {ClassName}", nameof(SearchMessageHandler));
            if (exception is UnauthorizedAccessException)
            {
                await request.Connection.ReplyUnauthorized(request.Message);
            }
            else
            {
                await request.Connection.ReplyError(request.Message, 500);
            }
        }

        /// <summary>
        /// Wraps a rejected message in a new UnauthorizedAccessException so it is logged and
        /// answered exactly like a thrown one.
        /// </summary>
        private async Task HandleUnauthorized<T>(ConnectionMessage<T> message) where T : RequestBody
        {
            await this.HandleException(message, new UnauthorizedAccessException());
        }
    }
}
