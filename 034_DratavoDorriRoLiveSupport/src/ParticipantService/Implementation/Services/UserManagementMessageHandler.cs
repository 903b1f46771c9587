/*
 * Answers user lookup, listing and search requests that arrive on an internal message bus. At
 * start, the hosted service subscribes one pipeline for each of five request types. Each pipeline
 * checks authorization against the message's connection, runs requests concurrently, reads
 * participants through the participant service and replies on the same connection. Authorization
 * rejections and handler exceptions both go to one error path, which logs them and sends an
 * unauthorized or error reply. All subscriptions live in one composite disposable, which is
 * released when the host stops.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Utils;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model.Generic;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Utils;
using System.Reactive.Disposables;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.Services
{
    public class UserManagementMessageHandler : BackgroundService
    {
        private readonly ILogger<UserManagementMessageHandler> _logger;
        private readonly IParticipantService _participantService;
        private readonly IExternalParticipantSearchService _externalParticipantSearchService;
        private readonly IInternalMessagesService _internalMessagesService;
        /// <summary>
        /// Holds every subscription made in SubscribeToMessages, so StopAsync can end them all with
        /// one call.
        /// </summary>
        private readonly CompositeDisposable _disposables;

        public UserManagementMessageHandler(
            ILogger<UserManagementMessageHandler> logger
            , IInternalMessagesService internalMessagesService
            ,IParticipantService participantService
            ,IExternalParticipantSearchService externalParticipantSearchService)
        {
            _logger = logger;
            _participantService = participantService;
            _externalParticipantSearchService = externalParticipantSearchService;
            _internalMessagesService = internalMessagesService;
            _disposables = new CompositeDisposable();
        }

        /// <summary>
        /// Only registers the subscriptions and returns at once. The handlers then run as messages
        /// arrive, outside this method. The stoppingToken is not used here; shutdown relies on
        /// StopAsync.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            SubscribeToMessages();
            return Task.CompletedTask;
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            // Ending the subscriptions before the base shutdown stops new requests from being
            // handled while the host stops.
            _disposables.Dispose();
            return base.StopAsync(cancellationToken);
        }

        private void SubscribeToMessages()
        {
            // In each pipeline, Authorize sends rejected messages to HandleUnauthorizedAsync.
            // SubscribeAsyncConcurrent lets several requests run at once. The second delegate
            // given to ExecuteSafeAsync gets the request and an exception and answers through
            // HandleMessageExceptionAsync.
            _disposables.Add(_internalMessagesService
                 .On<UserGetEntityRequest>().Authorize(message => message.Connection, HandleUnauthorizedAsync)
                 .SubscribeAsyncConcurrent(async request => await SafeOperation.ExecuteSafeAsync(request,
                    async request => {
                    var userId = request.Message.Body.UserId;
                        var user = await _participantService.FindByIdAsync(userId);
                        var userResponse = new UserGetEntityResponse()
                        {
                            User = user.ToUserEntity()
                        };
                        // Reply takes the original message, so the response goes back to the
                        // request it answers.
                        await request.Connection.Reply(request.Message, userResponse);
                    },
                    async (request, exception) =>
                        await HandleMessageExceptionAsync(request, exception))));


            _disposables.Add(_internalMessagesService
                 .On<UserGetIdRequest>().Authorize(message => message.Connection, HandleUnauthorizedAsync)
                 .SubscribeAsyncConcurrent(async request => await SafeOperation.ExecuteSafeAsync(request,
                    async request => {
                        var userName = request.Message.Body.UserName;
                        var user = await _participantService.FindByUserNameAsync(userName);
                        // The null-conditional means that if the name lookup returns null, the
                        // reply carries a null UserId rather than failing.
                        var userResponse = new UserGetIdResponse()
                        {
                            UserId = user?.Id
                        };
                        await request.Connection.Reply(request.Message, userResponse);
                    },
                    async (request, exception) =>
                        await HandleMessageExceptionAsync(request, exception))));


            _disposables.Add(_internalMessagesService
               .On<UserGetAllRegisteredRequest>().Authorize(message => message.Connection, HandleUnauthorizedAsync)
               .SubscribeAsyncConcurrent(async request => await SafeOperation.ExecuteSafeAsync(request,
                  async request =>
                  {
                      // Only ids are returned, in the order GetAllAsync yields them. With no
                      // participants, the reply holds an empty list.
                      List<Guid> users = new List<Guid>();
                      foreach (var user in await _participantService.GetAllAsync())
                      {
                          users.Add(user.Id);
                      }

                      var response = new UserGetAllRegisteredResponse() { Users = users };
                      await request.Connection.Reply(request.Message, response);
                  },
                  async (request, exception) =>
                      await HandleMessageExceptionAsync(request, exception))));


            _disposables.Add(_internalMessagesService
              .On<MellerexRegisteredUsersRequestMessage>().Authorize(message => message.Connection, HandleUnauthorizedAsync)
              .SubscribeAsyncConcurrent(async request => await SafeOperation.ExecuteSafeAsync(request,
                 async request => {
                     var connection = request.Connection;
                     // A missing Body is treated the same as missing Ids, because the
                     // null-conditional yields null.
                     var ids = request.Message.Body?.Ids;
                     // Only null selects everything. For example, Ids = [a, b] fetches just those
                     // two, and an empty list is still passed to GetByIdsExtended. A request with
                     // no Body or no Ids returns all participants in extended form.
                     var users = (ids != null) ? await _participantService.GetByIdsExtended(ids) : await _participantService.GetAllExtendedAsync();
                     // Select is deferred, so ToUserEntityExtended runs when the reply's Users
                     // sequence is enumerated, not at this line.
                     await connection.Reply(request.Message,
                                     new MellerexRegisteredUsersListMessage()
                                     {
                                         Users = users.Select(u => u.ToUserEntityExtended())
                                     });
                 },
                 async (request, exception) =>
                     await HandleMessageExceptionAsync(request, exception))));


            _disposables.Add(_internalMessagesService
                .On<UserSearchRequest>().Authorize(message => message.Connection, HandleUnauthorizedAsync)
                .SubscribeAsyncConcurrent(async request => await SafeOperation.ExecuteSafeAsync(request,
                   async request => {
                       var connection = request.Connection;
                       var searchRequest = request.Message.Body;
                       var  searchText = searchRequest.SearchText;
                       var type = searchRequest.ParticipantType;
                       // Take and Skip are passed on unchanged. For example, Skip 20 with Take 10
                       // asks for the third page of ten.
                       var take = searchRequest.Take;
                       var skip = searchRequest.Skip;

                       (IEnumerable<MellerexParticipant> users, int total) = await _participantService.SearchParticipants(searchText, type, take, skip);

                       // Total comes back with the page, so a caller can work out how many pages
                       // exist.
                       await connection.Reply(request.Message, new UserSearchResponse() { Users = users.Select(u => u.ToUserEntityExtended()), Total = total });
                   },
                   async (request, exception) =>
                       await HandleMessageExceptionAsync(request, exception))));
        }

        /// <summary>
        /// Rejections are turned into an UnauthorizedAccessException and sent through the shared
        /// handler. They are therefore logged and answered exactly like that exception thrown from
        /// a handler body.
        /// </summary>
        private async Task HandleUnauthorizedAsync<T>(ConnectionMessage<T> message) where T : RequestBody
        {
            await HandleMessageExceptionAsync(message, new UnauthorizedAccessException());
        }

        private async Task HandleMessageExceptionAsync<T>(ConnectionMessage<T> request, Exception exception) where T : RequestBody
        {
            // Every failure is logged at error level, rejections included, with only the class
            // name as context.
            _logger.LogError(exception, "Error on {ClassName}", nameof(UserManagementMessageHandler));

            // An UnauthorizedAccessException thrown inside a handler body also takes this branch,
            // so the caller cannot tell it apart from an Authorize rejection.
            if (exception is UnauthorizedAccessException)
            {
                await request.Connection.ReplyUnauthorized(request.Message);
            }
            else
            {
                // Any other exception gets code 500 with a null third argument, so no exception
                // detail is sent to the caller.
                await request.Connection.ReplyError(request.Message, 500, null);
            }
        }
    }
}
