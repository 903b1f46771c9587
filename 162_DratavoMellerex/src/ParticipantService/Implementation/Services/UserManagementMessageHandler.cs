/*
 * Answers user-related requests that arrive on the internal message bus. When the host starts it
 * subscribes to five request types. Each subscription checks authorization on the sending
 * connection and handles its requests concurrently. Each handler queries the participant service,
 * maps the participants into response entities and replies on the connection the request came
 * from. Thrown exceptions and failed authorization share one error path that logs the problem and
 * replies either unauthorized or with error code 500. All subscriptions are held in one disposable
 * collection, which is released when the host stops.
 */
namespace Dratavo.Mellerex.ParticipantService.Implementation.Services
{
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;
    using Dratavo.Mellerex.ParticipantService.Interfaces;
    using Dratavo.Mellerex.ParticipantService.Utils;
    using Dratavo.Mellerex.Share.Extensions;
    using Dratavo.Mellerex.Share.Model.UniversalMessages;
    using Dratavo.Mellerex.Share.Model.UniversalMessages.Base;
    using Dratavo.Mellerex.Share.Model.UniversalMessages.Base.Exceptions;
    using Dratavo.Mellerex.Share.Model.UniversalMessages.User;
    using Dratavo.Mellerex.Share.Utils.TaskHelper;
    using Dratavo.Mellerex.SignalingService.Common.Extensions;
    using Dratavo.Mellerex.SignalingService.Common.Interfaces;
    using Dratavo.Mellerex.SignalingService.Common.Utils;
    using System.Reactive.Disposables;
    using InternalMessagesService = SignalingService.Common.Interfaces.IInternalMessagesService;

    /// <summary>
    /// Processes messages for managing user.
    /// </summary>
    public class UserManagementMessageHandler : BackgroundService
    {
        private readonly ILogger<UserManagementMessageHandler> logger;
        private readonly IParticipantService participantService;
        private readonly IExternalParticipantSearchService externalParticipantSearchService;
        private readonly InternalMessagesService internalMessagesService;
        /// <summary>
        /// Holds every message subscription, so StopAsync can end them all with a single Dispose
        /// call.
        /// </summary>
        private readonly CompositeDisposable subscriptions = [];
        
        /// <summary>
        /// Initializes a new instance of the <see cref="UserManagementMessageHandler"/> class.
        /// </summary>
        /// <param name="logger">Logger instance.</param>
        /// <param name="internalMessagesService">Provide option to listen for internal message.</param>
        /// <param name="participantService">Instance of service that manager participants.</param>
        /// <param name="externalParticipantSearchService">Instance of service that is used to fetch participant from external sources.</param>
        public UserManagementMessageHandler(ILogger<UserManagementMessageHandler> logger, InternalMessagesService internalMessagesService, IParticipantService participantService, IExternalParticipantSearchService externalParticipantSearchService)
        {
            this.logger = logger;
            this.participantService = participantService;
            this.externalParticipantSearchService = externalParticipantSearchService;
            this.internalMessagesService = internalMessagesService;
        }

        /// <inheritdoc/>
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The subscriptions are set up synchronously and a completed task is returned at once.
            // Requests are then handled in the stream callbacks rather than in a long-running
            // loop, so stoppingToken is not used here.
            this.SubscribeArrival();

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            // Disposing the composite ends all five subscriptions before the base stop logic runs.
            // An Rx CompositeDisposable also disposes, straight away, anything added to it after
            // this point.
            this.subscriptions.Dispose();

            return base.StopAsync(cancellationToken);
        }

        private void SubscribeArrival()
        {
            // Every pipeline below follows the same order: filter the bus to one request type,
            // call Authorize on the message's connection with OnUnauthorized as the rejection
            // callback, then handle requests concurrently through ExecuteSafeAsync with
            // OnRequestException as its exception callback.
            this.subscriptions.Add(this.internalMessagesService
                .On<UserGetEntityRequest>()
                .Authorize(message => message.Connection, this.OnUnauthorized)
                .SubscribeAsyncConcurrent(
                    async request =>await request.ExecuteSafeAsync(this.OnGetUserDetailsRequest, this.OnRequestException)));

            this.subscriptions.Add(this.internalMessagesService
                .On<UserGetIdRequest>()
                .Authorize(message => message.Connection, this.OnUnauthorized)
                .SubscribeAsyncConcurrent(
                    async request =>await request.ExecuteSafeAsync(this.OnGetUserIdRequest, this.OnRequestException)));

            this.subscriptions.Add(this.internalMessagesService
                .On<UserGetAllRegisteredRequest>()
                .Authorize(message => message.Connection, this.OnUnauthorized)
                .SubscribeAsyncConcurrent(
                    async request =>await request.ExecuteSafeAsync(this.OnGetAllUsersRequest, this.OnRequestException)));

            this.subscriptions.Add(this.internalMessagesService
                .On<MellerexRegisteredUsersRequestMessage>()
                .Authorize(message => message.Connection, this.OnUnauthorized)
                .SubscribeAsyncConcurrent(
                    async request =>await request.ExecuteSafeAsync(this.OnMellerexRegisteredUsersRequest, this.OnRequestException)));

            this.subscriptions.Add(this.internalMessagesService
                .On<UserSearchRequest>()
                .Authorize(message => message.Connection, this.OnUnauthorized)
                .SubscribeAsyncConcurrent(
                    async request =>await request.ExecuteSafeAsync(this.OnSearchRequest, this.OnRequestException)));
        }

        private async Task OnGetUserDetailsRequest(SignalingService.Common.Model.Generic.ConnectionMessage<UserGetEntityRequest> request)
        {
            // The participant found by id is mapped with ToUserEntity and sent back in the
            // response.
            var user = await this.participantService.FindByIdAsync(request.Message.Body.UserId);
            var response = new UserGetEntityResponse
            {
                User = user.ToUserEntity()
            };
            // Reply is given the original message along with the response, so the answer returns
            // on the same connection that asked.
            await request.Connection.Reply(request.Message, response);
        }

        private async Task OnGetUserIdRequest(SignalingService.Common.Model.Generic.ConnectionMessage<UserGetIdRequest> request)
        {
            var user = await this.participantService.FindByUserNameAsync(request.Message.Body.UserName);
            // A user name that matches nobody gives a null UserId in a normal reply, not an error
            // reply.
            var response = new UserGetIdResponse
            {
                UserId = user?.Id
            };
            await request.Connection.Reply(request.Message, response);
        }

        private async Task OnGetAllUsersRequest(SignalingService.Common.Model.Generic.ConnectionMessage<UserGetAllRegisteredRequest> request)
        {
            // Only the ids are collected, one per participant, in the order GetAllAsync returns
            // them.
            var users = new List<Guid>();
            var allUsers = await this.participantService.GetAllAsync();
            foreach(var u in allUsers)
            {
                users.Add(u.Id);
            }
            var response = new UserGetAllRegisteredResponse()
            {
                Users = users
            };
            await request.Connection.Reply(request.Message, response);
        }

        private async Task OnMellerexRegisteredUsersRequest(SignalingService.Common.Model.Generic.ConnectionMessage<MellerexRegisteredUsersRequestMessage> request)
        {
            var connection = request.Connection;
            //Get users
            var ids = request.Message.Body?.Ids;
            // A missing body or a null Ids list means all participants in extended form. Any
            // non-null list, even an empty one, is looked up by id instead. For example, Ids = [a,
            // b] calls GetByIdsExtended with just those two.
            var users = ids != null ? await this.participantService.GetByIdsExtended(ids) : await this.participantService.GetAllExtendedAsync();

            await connection.Reply(request.Message, new MellerexRegisteredUsersListMessage()
            {
                Users = users.Select(u => u.ToUserEntityExtended())
            });
        }

        private async Task OnSearchRequest(SignalingService.Common.Model.Generic.ConnectionMessage<UserSearchRequest> request)
        {
            var connection = request.Connection;
            var userSearchBody = request.Message.Body;
            // The search text, participant type and paging values are passed through unchanged.
            // For example, Skip 20 with Take 10 asks for the third page of ten. The second tuple
            // value is returned as Total next to the page.
            var (users, total) = await this.participantService.SearchParticipants(userSearchBody.SearchText, userSearchBody.ParticipantType, userSearchBody.Take, userSearchBody.Skip);

            await connection.Reply(request.Message, new UserSearchResponse()
            {
                Users = users.Select(u => u.ToUserEntityExtended()),
                Total = total
            });
        }

        /// <summary>
        /// A rejected connection is turned into an UnauthorizedAccessException, so it follows the
        /// same logging and reply path as handler failures and gets the unauthorized reply.
        /// </summary>
        private async Task OnUnauthorized<T>(SignalingService.Common.Model.Generic.ConnectionMessage<T> message)
            where T : RequestBody
        {
            await this.OnRequestException(message, new UnauthorizedAccessException());
        }

        #pragma warning disable CA1031 // Do not catch general exception types
        private async Task OnRequestException<T>(SignalingService.Common.Model.Generic.ConnectionMessage<T> request, Exception exception)
            where T : RequestBody
        {
            // Every failure, authorization rejections included, is logged at error level with the
            // class name.
            this.logger.LogError(exception, "Error on {ClassName}", nameof(UserManagementMessageHandler));
            // The exception type picks the reply. UnauthorizedAccessException and its subclasses,
            // including the one from OnUnauthorized, get an unauthorized reply. Any other
            // exception gets a generic error reply with code 500.
            if (exception is UnauthorizedAccessException)
            {
                await request.Connection.ReplyUnauthorized(request.Message);
            }
            else
            {
                await request.Connection.ReplyError(request.Message, 500);
            }
        }
        #pragma warning restore CA1031 // Do not catch general exception types
    }
}
