/*
 * Helpers for a live-view service that relay position updates to subscribed connections, read
 * device ids and user identity from incoming messages, and validate subscription topics. They also
 * turn parsed SQL-like WHERE and FROM expressions into position ids, device and group ids, or
 * relative times. Sessions are paused or stopped only when they show offline devices. A topic
 * containing a slash is resolved against a list of shared topics that is cached for ten minutes;
 * any other topic is looked up by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using LiveView.Xds.Controllers;
using LiveView.Xds.Models;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.SqlServer.Management.SqlParser.Parser;
using Dratavo.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Landanix.Contracts;

namespace LiveView.Xds
{
  internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
  {
    #region Subscribe Session

    /// <summary>
    /// Yields null when no user is found for the connection; a non-null identity that is not a
    /// ClaimsIdentity makes the cast throw InvalidCastException.
    /// </summary>
    private static ClaimsIdentity GetIdentity(LiveViewMessage message) => (ClaimsIdentity)LiveViewController.GetUserByConnection(message.Connection)?.Identity;

    private static IEnumerable<string> GetDevices(LiveViewMessage message)
    {
      // DeviceList is read as a JSON array, and elements without a dId property or with a null dId
      // are skipped, so [{"dId":"a"},{"x":1}] yields just "a"; the query is lazy and runs when
      // enumerated.
      return message.DeviceList == null
        ? Array.Empty<string>()
        : from el in ((JsonElement)message.DeviceList).EnumerateArray()
          let dId = el.TryGetProperty("dId", out JsonElement dIdElement) ? dIdElement.GetString() : null
          where dId != null
          select dId;
    }

    private Guid GetServerId() => at.CurrentHost.HostPublicId;

    public Task<IList<int>> ProcessUpdate(LiveViewPositionUpdate update)
    {
      List<int> notAwailableSessions = new List<int>();
      // Each key of the returned map is looked up in ar; keys with no session there are collected
      // and returned instead of being sent.
      IDictionary<int, string> toSend = bh.ProcessUpdate(update);
      foreach (KeyValuePair<int, string> kv in toSend)
      {
        if (ar.TryGetValue(kv.Key, out LiveViewSession session))
        {
          session.WebSocket.Send(kv.Value);
        }
        else
        {
          notAwailableSessions.Add(kv.Key);
        }
      }
      // All sends happen synchronously before this already-completed task is returned.
      return Task.FromResult((IList<int>)notAwailableSessions);
    }

    #endregion

    #region Backup Queries

    private IEnumerable<int> ProcessFilter(ICollection<SqlParser.LogicalExpression> filters)
    {
      // An empty filter list throws; filters that are negated, use other operators, or name any
      // field except tId are ignored.
      if (filters.Count <= 0)
      {
        throw new ArgumentException("Invalid query - the filter (Where) is not specified");
      }
      List<int> ids = [];
      foreach (SqlParser.LogicalExpression filter in filters)
      {
        bool isPositionIdsFilter = filter.Field.Equals("tId", StringComparison.OrdinalIgnoreCase);
        if (!filter.Not && filter.Operator.Equals("in", StringComparison.OrdinalIgnoreCase) && filter.Value.StartsWith('(') && isPositionIdsFilter)
        {
          // For tId in (1,2,3), the parentheses are trimmed and the rest split on commas into 1,
          // 2, 3; int.Parse throws FormatException on any non-numeric item.
          string value = filter.Value.TrimStart('(').TrimEnd(')');
          ids.AddRange(value.Split(',').Select(i => int.Parse(i)));
        }
        else if (!filter.Not && filter.Operator == "=" && isPositionIdsFilter)
        {
          // The "=" form is also split on commas, so tId = 5 adds just 5.
          ids.AddRange(filter.Value.Split(',').Select(i => int.Parse(i)));
        }
      }
      return ids;
    }

    private void ProcessGroup(ICollection<SqlParser.LogicalExpression> filters, out IEnumerable<SqlParser.LogicalExpression> filterExpressions, out IEnumerable<string> deviceIds, out IEnumerable<string> deviceGroupIds)
    {
      // deviceId and deviceGroup constraints are moved out of the expression list, and every other
      // expression is kept for later use.
      if (filters.Count <= 0)
      {
        throw new ArgumentException("Invalid query - the filter (FROM) is not specified");
      }
      List<SqlParser.LogicalExpression> filterExpressionList = [];
      List<string> deviceIdsList = [];
      List<string> deviceGroupIdsList = [];
      foreach (SqlParser.LogicalExpression filter in filters)
      {
        bool isDeviceIds = filter.Field.Equals("deviceId", StringComparison.OrdinalIgnoreCase);
        bool isDeviceGroup = filter.Field.Equals("deviceGroup", StringComparison.OrdinalIgnoreCase);
        if (!filter.Not && filter.Operator.Equals("in", StringComparison.OrdinalIgnoreCase) && filter.Value.StartsWith('(') && (isDeviceIds || isDeviceGroup))
        {
          string[] valuesIds = filter.Value.TrimStart('(').TrimEnd(')').Split(',');
          List<string> list = isDeviceIds ? deviceIdsList : deviceGroupIdsList;
          // Surrounding single or double quotes are trimmed from each item, so deviceId in
          // ('a',"b") adds a and b.
          list.AddRange(valuesIds.Select(i => i.Trim('\'').Trim('"')));
        }
        else if (!filter.Not && filter.Operator == "=" && isDeviceIds)
        {
          // Values from the "=" form are added unchanged, without quote trimming.
          deviceIdsList.Add(filter.Value);
        }
        else if (!filter.Not && filter.Operator == "=" && isDeviceGroup)
        {
          deviceGroupIdsList.Add(filter.Value);
        }
        else
        {
          filterExpressionList.Add(filter);
        }
      }
      //Clear the last logical operator- it doesnt make sense anymore
      SqlParser.LogicalExpression lastExpress = filterExpressionList.LastOrDefault();
      // This changes the kept expression itself, which is the same object that the caller's filter
      // collection holds.
      if (lastExpress != null)
      {
        lastExpress.LogicalOperator = default(Tokens);
      }
      filterExpressions = filterExpressionList;
      deviceIds = deviceIdsList;
      deviceGroupIds = deviceGroupIdsList;
    }



    private IEnumerable<int> ProcessTimePeriod(ICollection<SqlParser.LogicalExpression> filters)
    {
      // Only the first filter is read, and it must be relTime with "="; any later filters are
      // ignored.
      SqlParser.LogicalExpression filter = filters.FirstOrDefault() ?? throw new ArgumentException("Invalid query - the relative time (WHERE) is not specified");
      if (!filter.Field.Equals("relTime", StringComparison.OrdinalIgnoreCase) || filter.Operator != "=")
      {
        throw new ArgumentException("Invalid query - the relative time (WHERE) is not valid");
      }
      string value = filter.Value.TrimStart('(').TrimEnd(')');
      // relTime = (5,10) gives 5 and 10; parsing is lazy, so bad numbers throw only when the
      // result is enumerated.
      return value.Split(',').Select(i => int.Parse(i));
    }

    #endregion

    #region UnSubscribe and Send notification session

    private Task PauseVerification(LiveViewSession session)
    {
      // Sessions that do not show offline devices never reach bh and get a completed task.
      if (!session.ShowOfflineDevices)
      {
        return Task.CompletedTask;
      }
      return bh.PauseSession(session.SessionId);
    }

    private Task StopVerification(LiveViewSession session)
    {
      if (!session.ShowOfflineDevices)
      {
        return Task.CompletedTask;
      }
      return bh.StopSession(session.SessionId);
    }
    #endregion

    #region Private Methods 
    private Task RefreshSession(LiveViewMessage message)
    {
      dw(message, true);
      return Task.CompletedTask;
    }

    private void Subscribe(IConnection conn, IEnumerable<string> jsons)
    {
      // Each JSON string is sent on the connection in the order the sequence gives.
      foreach (string j in jsons)
      {
        conn.Send(j);
      }
    }

    #endregion

    private string ValidateTopicName(string name)
    {
      // The name is returned unchanged when it appears in bc.TopicPropertyKeys; otherwise this
      // throws.
      if (!bc.TopicPropertyKeys.Contains(name))
      {
        throw new ArgumentException("Unrecorganized topic name: " + name);
      }
      return name;
    }

    private IEnumerable<SqlParser.SqlParsingConfiguration.TopicEntity> ValidateTopics(string topic)
    {
      if (topic.Contains("/"))
      {
        string[] topicParts = topic.Split("/");
        // A shared topic must have exactly two non-empty parts, such as "p/k"; "p/" or "a/b/c"
        // throws.
        if (topicParts.Length != 2 || string.IsNullOrEmpty(topicParts[0]) || string.IsNullOrEmpty(topicParts[1]))
        {
          throw new ArgumentException("Not enough parameters provided for shared topics");
        }
        // .Result blocks until the cached list is available, and the list is cached under
        // "sharedTopics" with a ten-minute sliding expiration.
        return ay.GetOrCreateAsync<IEnumerable<SqlParser.SqlParsingConfiguration.SharedTopicEntity>>("sharedTopics", async entry =>
          {
            entry.SlidingExpiration = TimeSpan.FromMinutes(10);
            entry.SetValue(await @as.StartApiSessionForSharedTopics());
            return (IEnumerable<SqlParser.SqlParsingConfiguration.SharedTopicEntity>)entry.Value;
          }).Result
          .Where(sharedTopic => (sharedTopic.pid + "/" + sharedTopic.key).Equals(topic, StringComparison.Ordinal));
      }
      else
      {
        // A plain topic must be a key in bc.TopicNames and is returned as a single-element list.
        if (!bc.TopicNames.TryGetValue(topic, out SqlParser.SqlParsingConfiguration.TopicEntity topicEntity))
        {
          throw new ArgumentException("Unrecorganized topic name: " + topic);
        }
        return new List<SqlParser.SqlParsingConfiguration.TopicEntity>() { topicEntity };
      }
    }
  }
}
