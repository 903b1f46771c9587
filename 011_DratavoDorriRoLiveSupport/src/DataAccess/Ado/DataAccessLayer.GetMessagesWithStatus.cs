/*
 * Pairs chat messages with their status rows, read together from one query.
 */
namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

using System.Collections.Generic;
using Microsoft.Data.SqlClient;

public record ChatMessageWithStatusData(IEnumerable<ChatMessageData> Messages, IEnumerable<ChatMessageStatusData> Statuses);
