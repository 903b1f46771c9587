/*
 * Groups message acknowledgements from many callers into batched database writes. AckMessages
 * stamps each caller's request with the current Unix time in milliseconds and awaits the inherited
 * Execute. OnBatchExecute flattens a batch into one row per participant and message and sends all
 * the rows to the status provider in one call. OnResponse then gives each request's completion
 * source only its own part of the combined result.
 */
using System;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.Share.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    public class MessageAckBatchingExecutor
        : BatchingExecutor<MessageAckRequest, ChatMessageWithStatusData>,
            IMessageAckBatchingExecutor
    {
        private readonly IChatMessageStatusDataProvider _provider;

        public MessageAckBatchingExecutor(IChatMessageStatusDataProvider provider,
            string connectionString,
            IOptions<ConcurrencyConfiguration> concurrencyConfiguration)
            : base(connectionString, concurrencyConfiguration)
        {
            // This check runs after the base constructor has already received the string. Empty
            // and whitespace-only strings are also rejected here.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            _provider = provider;
        }

        public async Task<ChatMessageWithStatusData> AckMessages(Guid userId, IEnumerable<Guid> messageIds, MessageAckStatus status)
        {
            // The time is taken when the caller makes the request, not when the batch runs.
            var currentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // The HashSet collapses repeated message ids. For example, ids M, M and N become a set
            // of two ids.
            return await Execute(new MessageAckRequest
            {
                MessageIds = new HashSet<Guid>(messageIds.ToList()),
                ParticipantId = userId,
                Status = (int) status,
                StatusTime = currentTime
            });
        }

        protected override void OnResponse(
            IEnumerable<(MessageAckRequest request, TaskCompletionSource<ChatMessageWithStatusData> ResultSource)> requests,
            ChatMessageWithStatusData batchResult)
        {
            foreach (var (request, completionSource) in requests)
            {
                try
                {
                    // Messages are matched by id only, while statuses must also match the
                    // participant. For example, if users A and B both acknowledge message M, each
                    // gets M but only their own status.
                    var messages = batchResult.Messages.Where(m => request.MessageIds.Contains(m.Id)).ToList();
                    var statuses = batchResult.Statuses.Where(s => s.ParticipantId == request.ParticipantId && request.MessageIds.Contains(s.MessageId));

                    completionSource.SetResult(new ChatMessageWithStatusData(messages, statuses));
                }
                catch (Exception ex)
                {
                    // A failure while filtering results fails only this request; the loop still
                    // completes the remaining requests.
                    completionSource.SetException(ex);
                }
            }
        }

        /// <summary>
        /// This returns true for every request, so none is treated as a duplicate.
        /// </summary>
        protected override bool IsUniqueData(MessageAckRequest req, HashSet<MessageAckRequest> reqUniqueCollection) => true;

        protected override async Task<ChatMessageWithStatusData> OnBatchExecute(SqlConnection conn, IEnumerable<MessageAckRequest> batch, CancellationToken cancellation)
        {
            // OrderByDescending is stable and DistinctBy keeps the first occurrence, so the
            // highest status wins for each participant and message pair. For example, statuses 1
            // and 2 from A for M leave only the row with status 2 and its StatusTime.
            var preparedData = batch
                .OrderByDescending(r => r.Status)
                .SelectMany(r => r.MessageIds, (x, id) => new MessageAckDto
                {
                    ParticipantId = x.ParticipantId,
                    Status = x.Status,
                    StatusTime = x.StatusTime,
                    MessageId = id
                })
                .DistinctBy(r => new { r.ParticipantId, r.MessageId });

            // The query above is lazy and is enumerated only when the provider reads it.
            return await _provider.BatchAckMessages(preparedData, cancellation);
        }

    }

    /// <summary>
    /// One row per participant and message pair, built from a request during batch execution.
    /// </summary>
    public class MessageAckDto
    {
        public Guid MessageId { get; set; }
        public Guid ParticipantId { get; set; }
        public int Status { get; set; }
        public long StatusTime { get; set; }
    }

    /// <summary>
    /// One caller's acknowledgement, which covers a set of messages with a single status and time.
    /// </summary>
    public class MessageAckRequest
    {
        public HashSet<Guid> MessageIds { get; set; }
        public Guid ParticipantId { get; set; }
        public int Status { get; set; }
        public long StatusTime { get; set; }
    }
}
