/*
 * Applies a batch of configuration diffs from a device mux message to the config repository, then
 * reloads the affected settings and answers with the current config sync state. Each "add" diff is
 * stored as a ConfigEntity whose payload string is shaped according to its type, and each "rm"
 * diff deletes by id. Every touched type is reloaded once, after all diffs are applied, before the
 * reply is built and flagged as a response.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

using Application.Abstractions;
using Application.Core.Comm.Abstractions;

using Domain.Entities;

using MediatR;

using Microsoft.Extensions.Logging;

namespace Application.Core.Comm.Contracts.DeviceMux;

internal sealed class ConfigSyncMessageHandler(ILogger<ConfigSyncMessageHandler> logger, IGenericRepository<ConfigEntity> repository, ISender sender, ICommManagerService comm, IReloadOptionsHook hook) : IConfigSyncMessageHandler
{
	private readonly ILogger<ConfigSyncMessageHandler> _logger = logger;
	private readonly IGenericRepository<ConfigEntity> _repository = repository;
	private readonly ISender _sender = sender;
	private readonly ICommManagerService _comm = comm;
	private readonly IReloadOptionsHook _hook = hook;

	public async Task HandleMessage(DeviceMuxMessage mux)
	{
		var payload = JsonSerializer.Deserialize<ConfigSyncMessagePayload>(mux.Payload.Value);
		// A literal JSON null deserializes to null; the handler then returns without touching the
		// repository or sending any reply.
		if (payload is null)
		{
			_logger.LogError("Failed to deserialize CONFIG SYNC MSG");
			return;
		}

		// A set, so several diffs of the same type trigger that type's reload hook only once.
		var reloadedConfigTypes = new HashSet<string>();
		foreach (var diff in payload.ConfigDiffs)
		{
			switch (diff.Operation)
			{
				case "add":
					{
						// Picks how the diff's array payload becomes the stored string; types not
						// listed leave it null, so the diff is logged, skipped, and its type is
						// not reloaded.
						Func<JsonArray, string>? payloadPostProcessor = null;

						switch (diff.Type)
						{
							case "webAppCfg":
							case "shrTopic":
								payloadPostProcessor = NameValuePostProcessor;
								break;

							case "sysLVCfg":
							case "usrLVCfg":
							case "appList":
							case "cookCfg":
							case "profVPN":
							case "profWL":
							case "profSQ":
							case "landanixCfg":
							case "profOI":
							case "profFD":
							case "profAP":
							case "mellerex":
							case "fdCfg":
								// These types store the diff's payload array as its JSON text,
								// unchanged.
								payloadPostProcessor = array => diff.Payload.ToString();
								break;

							default:
								break;
						}

						if (payloadPostProcessor is null)
						{
							_logger.LogError("Configuration: {Config} is not supported by the agent!", diff.Type);
							continue;
						}

						var processedPayload = payloadPostProcessor?.Invoke(diff.Payload);
						// Id and ConfigId both take the diff id, so a later "rm" diff with that id
						// targets this row.
						await _repository
							.Insert(new ConfigEntity
							{
								Id = diff.Id,
								ConfigId = diff.Id,
								Type = diff.Type,
								Payload = processedPayload!
							});

						reloadedConfigTypes.Add(diff.Type);
						break;
					}

				case "rm":
					{
						// Read before deleting so the type is still known for the reload; if
						// nothing is found, no type is added.
						var entity = await _repository.GetById(diff.Id);
						await _repository.DeleteById(diff.Id);

						if (entity != null)
						{
							reloadedConfigTypes.Add(entity.Type);
						}

						break;
					}
			}
		}

		// Runs only after every diff is applied, so hooks see the final state of the batch.
		foreach (var reloadedConfigType in reloadedConfigTypes)
		{
			await _hook.Trigger(reloadedConfigType);
		}

		var replyPayload = await _sender.Send(new GetConfigSyncMessagePayload());
		// The reply reuses the current sync payload, with the Response flag added to its existing
		// flags.
		replyPayload.Flags |= Dratavo.Comm.Protocol.MessageFlags.Response;
		await _comm.SendMuxMessage(replyPayload);
	}

	/// <summary>
	/// Reads only the first array element as an object and turns each property into a name/value
	/// entry, e.g. [{"a":"1","b":"2"}] becomes [{"name":"a","value":"1"},{"name":"b","value":"2"}];
	/// an empty array or a null first element yields "[]".
	/// </summary>
	private static string NameValuePostProcessor(JsonArray payload)
	{
		List<Dictionary<string, JsonNode>> collector = [];

		if (payload.Count == 0)
		{
			return JsonSerializer.Serialize(collector);
		}

		var payloadNode = payload[0];
		if (payloadNode is null)
		{
			return JsonSerializer.Serialize(collector);
		}

		foreach (var (name, value) in payloadNode.AsObject())
		{
			//  ⬇⬇ We are currently only decoding [ "name": "value" ]
			var collectorItem = new Dictionary<string, JsonNode?>
			{
				["name"] = name,
				["value"] = value
			};

			collector.Add(collectorItem);
		}

		return JsonSerializer.Serialize(collector);
	}
}
