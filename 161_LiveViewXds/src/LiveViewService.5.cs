/*
 * Runs a SQL-like LiveView query, either as a topic lookup or as a live API session. SelectParser
 * splits the query. A query with no view sections must read FROM topics and goes straight to the
 * resolver. Otherwise the selected topics are resolved, including shared "pid/key" topics fetched
 * over HTTP and cached for an hour. A resolver session is then started and a start message goes to
 * each connected LANDANIX service. The method waits for the session task or a timeout and always
 * closes the session, then may post-process the JSON result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Azure;
using Azure.AI.OpenAI;
using OpenAI;
using OpenAI.Chat;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.HelpDesk.Framework.Configuration;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Contracts;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Unity.Interception.Utilities;
using Landanix.Contracts;
using IProtocolHandler = Dratavo.Comm.IProtocolHandler;
using LiveView.Xds.Models;
using LiveView.Xds.SqlParser;
using static LiveView.Xds.SqlParser.SqlParsingConfiguration;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.SqlServer.Server;
using Dratavo.HelpDesk.Framework.Extensions;
using Dratavo.HelpDesk.Framework.RestApi;

namespace LiveView.Xds
{
	internal sealed partial class LiveViewService : ILiveViewXdsService, ILiveViewService, IProtocolHandler, ILiveViewIndoorService
	{
		/// <summary>
		/// Returns XML for topic queries and JSON for session queries; the waitingTimes dictionary
		/// must hold the LANDANIX_wait and XDS_wait keys (in seconds) when it is supplied.
		/// </summary>
		public async Task<string> Execute(string query, IDictionary parameters, ClaimsPrincipal user = null, string azureToken = null, Dictionary<string, int> waitingTimes = null, bool includeOffline = false)
		{
			ArgumentNullException.ThrowIfNull(query, nameof(query));

			Log.InfoFormat($"LiveView API query: {query}");
			// Null when there is no user or no UserId claim; it is parsed as a Guid before the
			// resolver is called.
			string userId = ((ClaimsIdentity)user?.Identity)?.GetClaimValue("UserId", false);

			var selectParser = new SelectParser(_parsingConfiguration);
			// Double quotes become single quotes, so both quoting styles reach the parser
			// identically.
			selectParser.Parse(query.Replace('"', '\''));

			string predicate;

			if (selectParser.FromExpressions.Count == 0)
			{
				string from = null;
				if (selectParser.From?.Count > 0)
				{
					from = selectParser.From[0];
				}

				if (!string.Equals(from, "topics", StringComparison.OrdinalIgnoreCase))
				{
					throw new InvalidOperationException("from expression not recognised");
				}

				// The projection is lazy; each name is validated only when string.Join enumerates
				// it below.
				var returnTopics = selectParser.Select?.Select(a =>
				{
					if (!_parsingConfiguration.TopicPropertyKeys.Contains(a))
					{
						throw new ArgumentException($"Unrecorganized topic name: {a}");
					}

					return a;
				});

				var filters = ExtractFilters(selectParser.WhereExpressions);

				predicate = await _liveViewResolver.StartApiSessionForTopics(
					string.Join(",", returnTopics),
					string.Join(",", filters),
					Guid.Parse(userId));

				return LiveViewMessage.HandleXml(predicate);
			}
			else
			{
				GetViewSections(selectParser.FromExpressions, out IEnumerable<LogicalExpression> viewFilters, out var departments, out var userGroups);
				// SelectMany is deferred, so each later Any or Where pass re-runs this lambda,
				// including the cache lookup.
				IEnumerable<TopicEntity> topics = selectParser.Select?.SelectMany<string, TopicEntity>(a =>
				{
					string topic = a;
					if (topic.Contains("/"))
					{
						var mix = topic.Split("/");
						// For example, "12/abc" passes, while "12/" or "a/b/c" are rejected.
						if (mix?.Count() != 2 || string.IsNullOrEmpty(mix[0]) || string.IsNullOrEmpty(mix[1]))
						{
							throw new ArgumentException($"Not enough parameters provided for shared topics");
						}

						// The single "sharedTopics" cache entry serves all callers; .Result blocks
						// until the HTTP fetch finishes. A topic matches when pid + "/" + key
						// equals it exactly, case-sensitive.
						return _cache.GetOrCreateAsync("sharedTopics", async entry =>
						{
							string url = $"{_parsingConfiguration.TopicPath}/resolver/shared-topics";
							using var httpResponseMessage = await _httpClient.GetAsync(url);

							if (httpResponseMessage.StatusCode != HttpStatusCode.OK)
							{
								// Expiring at once means a failed fetch is retried on the next
								// call, not cached for an hour.
								entry.AbsoluteExpiration = DateTimeOffset.Now;
								return Array.Empty<SharedTopicEntity>();
							}

							var sharedTopics = await httpResponseMessage.Content.ReadFromJsonAsync<IEnumerable<SharedTopicEntity>>() ?? Array.Empty<SharedTopicEntity>();

							// Set cache absolute expiration (independent of last access)
							entry.AbsoluteExpiration = DateTimeOffset.Now.AddHours(1);
							return sharedTopics;

						}).Result.Where(sharedTopic => string.Concat(sharedTopic.pid, "/", sharedTopic.key).Equals(topic, StringComparison.Ordinal));
					}

					if (!_parsingConfiguration.TopicNames.TryGetValue(topic, out TopicEntity tp))
					{
						throw new ArgumentException($"Unrecorganized topic name: {topic}");
					}

					return new List<TopicEntity> { tp };
				});

				// The marker ids -100, 0 and -101 set the three flags before the markers are
				// filtered out.
				bool hasAiTopics = topics.Any(t => t.tId == -100);
				bool hasDevLoc = topics.Any(t => t.tId == 0);
				bool hasDevRank = topics.Any(t => t.tId == -101);
				if (hasAiTopics)
				{
					if (string.IsNullOrEmpty(azureToken) || !await CheckAzureKey(azureToken))
					{
						throw new ArgumentException($"The Azure key is not valid");
					}

					if (!hasDevLoc)
					{
						// AI suggestions need location data, so the "loclatlong" topic is added
						// when no topic with id 0 was selected.
						topics = topics.Append(_parsingConfiguration.TopicNames.GetValueOrDefault("loclatlong"));
					}
				}

				// The marker topics are not sent to LANDANIX; only the flags carry them forward.
				topics = topics.Where(topic => topic.tId != -100);
				topics = topics.Where(topic => topic.tId != -101);

				// Time is in milliseconds: a LANDANIX_wait of 5 gives 5000; otherwise ApiTimeout
				// is used.
				LiveViewMessage attributes = new LiveViewMessage()
				{
					Type = "Start",
					Mode = "req",
					Status = "ok",
					State = "live",
					Time = waitingTimes == null ? (int)_parsingConfiguration.ApiTimeout.TotalMilliseconds : waitingTimes["LANDANIX_wait"]*1000,
					ViewName = "LV API Call",
					ViewId = -1,
					ViewVersion = -1,
					ViewType = 10
				};
				attributes.TopicList = topics;
				// Runs after the markers are removed, so a query selecting only the rank marker
				// fails here.
				if (topics == null || !topics.Any())
				{
					throw new ArgumentException("Invalid query - the topics (SELECT) are not specified");
				}

				// The same filter object goes on the start message and, serialized, to the
				// resolver.
				dynamic filter = new ExpandoObject();
				filter.flt = viewFilters;
				filter.dLst = string.Join(",", departments);
				filter.dGrp = string.Join(",", userGroups);
				filter.relTime = GetTimeInterval(selectParser.WhereExpressions);

				attributes.Filter = filter;
				var contentAttributes = System.Text.Json.JsonSerializer.Serialize(filter);

				// Item1 is the new session id; Item2 holds the offline devices added below when
				// requested.
				var sessionInfo = await _liveViewResolver.StartApiSession(contentAttributes, Guid.Parse(userId), _cacheClient.CurrentHost.HostPublicId, includeOffline);
				int sessionId = sessionInfo.Item1;
				LiveViewSession session = new LiveViewSession(sessionId);

				// The session is stored before any message is sent, so early responses can find
				// it.
				_sessionStorage.StoreSession(session);
				attributes.SessionId = sessionId;

				if (includeOffline)
				{
					session.AddOffLineDevices(sessionInfo.Item2);
				}

				Log.InfoFormat($"LiveView API session {sessionId} starts");

				int count = 0;
				// count tallies only services that were connected and accepted the message; an
				// IOException is logged and the loop moves on.
				foreach (KeyValuePair<int, ILiveViewLandanixService> landanix in _landanixServices)
				{
					try
					{
						if (IsConnected(landanix.Value))
						{
							landanix.Value.Process(attributes.ToJson());
							count++;
						}
						else
						{
							Log.Error($"LiveView service error: LANDANIX {landanix.Key} not connected");
						}
					}
					catch (System.IO.IOException e)
					{
						Log.Error($"LiveView service error: LANDANIX {landanix.Key} error");
						Log.Error(e);
					}
				}

				// Tells the session how many responses to wait for.
				session.SetExpectedResponses(count);

				string result;

				try
				{
					//wait for task to complete, many responses will be received
					var timeOut = waitingTimes == null ? _parsingConfiguration.ApiTimeout.Add(TimeSpan.FromSeconds(10)) : TimeSpan.FromSeconds((waitingTimes["XDS_wait"]));
					if (await Task.WhenAny(session.ApiTask, Task.Delay((int)timeOut.TotalMilliseconds)) == session.ApiTask)
					{
						result = await session.ApiTask;
					}
					else
					{
						Log.Error($"LiveView API session {sessionId} timed out.");
						// On timeout the session reports whatever it has gathered so far.
						result = session.Report();
					}
				}
				finally
				{
					// In finally, so the session is closed even if awaiting the task throws.
					CloseSession(sessionId);
				}

				if (hasDevRank)
				{
					// Devices lacking devStatus get 1; the result is re-serialized from the root
					// so the whole object, not just devLst, is returned.
					JsonArray devicesNode = JsonNode.Parse(result).AsObject()["devLst"].AsArray();

					foreach (dynamic device in devicesNode)
					{
						if (!device.ContainsKey("devStatus"))
						{
							device["devStatus"] = 1;
						}
					}

					result = devicesNode.Root.ToJsonString();
				}

				if (hasAiTopics)
				{
					// The same Azure token already checked above is used to add AI suggestions to
					// the result.
					result = await UpdateSuggestions(result, azureToken);
				}
				return result;

			}
		}
	}
}
