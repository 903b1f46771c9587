/*
 * Turns a reader that returns message rows, optionally followed by a second result set of status
 * rows, into one ChatMessageWithStatusData. It reuses the column mappings and row parsers of the
 * message and status providers.
 */
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data.Common;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    public static class ChatProviderUtils
    {
        public static async Task<ChatMessageWithStatusData> ReadMessagesAndStatuses(SqlDataReader reader, CancellationToken cancellationToken)
        {
            // The ordinals are resolved once against the first result set and reused for every row
            // in it.
            ChatMessageDataProvider.OrdinalColumnMapping chatMessageMapping = ChatMessageDataProvider.GetColumnMapping(reader);

            List<ChatMessageData> messageDatas = new List<ChatMessageData>();

            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            {
                messageDatas.Add(ChatMessageDataProvider.ParseEntity(reader, chatMessageMapping));
            }

            List<ChatMessageStatusData> messageStatuses = new List<ChatMessageStatusData>();

            // If there is no second result set, the statuses list stays empty instead of failing.
            if (await reader.NextResultAsync(cancellationToken).ConfigureAwait(false))
            {
                // The mapping is built again because the ordinals belong to the new result set.
                ChatMessageStatusDataProvider.OrdinalColumnMapping columnMapping = ChatMessageStatusDataProvider.GetColumnMapping(reader);

                while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    messageStatuses.Add(ChatMessageStatusDataProvider.ParseEntity(reader, columnMapping));
                }
            }

            return new ChatMessageWithStatusData(messageDatas, messageStatuses);
        }
    }
}
