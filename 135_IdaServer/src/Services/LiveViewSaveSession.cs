/*
 * Buffers device rows for saved sessions and writes them to the database in batches. Process adds
 * one JSON string per device to a bag keyed by saved session id and starts a 7-second timer if
 * none is running. Each tick joins each bag's rows with commas and passes them to
 * InsertBulkDeviceData, then removes bags that are empty. Once the dictionary is empty, the tick
 * disposes the timer, and the next Process call creates a new one. _sync keeps adds, the
 * join-and-clear step, bag removal and the timer start and stop from interleaving.
 */
using Ida.Server.Common;
using Ida.Server.InsightDB;
using Ida.Server.McMessages;
using Ida.Server.Utils;
using Microsoft.Extensions.Logging;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using Landanix.Contracts;

namespace Ida.Server.Services
{
    internal class LiveViewSaveSession
    {
        private readonly ILogger _logger;
        private readonly string sqlConnectionString;
        private Timer? timer = null;
        private readonly object _sync = new();
        private int _running;
        private readonly ConcurrentDictionary<int, ConcurrentBag<string>> _bulkDatabulk = new();

		public LiveViewSaveSession(ILogger<LiveViewSaveSession> logger)
        {
            _logger = logger;

            var configService = Container.GetService<IConfigurationService>();
            var globalConfig = configService.Get().GlobalConfiguration;
            sqlConnectionString = globalConfig["sqlConnectionString"];

        }

        public void Process(int savedSessionId, LiveViewMessage devicePayload)
		{
			lock (_sync)
			{
				// The add runs under _sync, so a tick cannot remove this bag between GetOrAdd and
				// the adds below.
				var bag = _bulkDatabulk.GetOrAdd(savedSessionId, new ConcurrentBag<string>());

				// DeviceList may arrive as a JsonElement array or as a JsonArray node. Each
				// element is stored as its own JSON text, and any other shape adds nothing.
				if (devicePayload.DeviceList is JsonElement el && el.ValueKind == JsonValueKind.Array)
				{
					foreach (var d in el.EnumerateArray())
						bag.Add(JsonSerializer.Serialize(d));
				}
				else if (devicePayload.DeviceList is System.Text.Json.Nodes.JsonArray legacyArray)
				{
					foreach (var node in legacyArray)
						bag.Add(JsonSerializer.Serialize(node));
				}

				// The first due time and the period are both 7000 ms.
				if (timer is null && !bag.IsEmpty)
				{
					_logger.LogWarning("LiveViewSaveSession: New Timer is started");
					timer = new Timer(TimerProcess, null, 7000, 7000);
				}
			}
		}

        public void TimerProcess(Object state)
        {
            // Exchange returns the old flag. A 1 means another tick is still running, so this one
            // returns without touching the flag.
            if (Interlocked.Exchange(ref _running, 1) == 1)
                return;
            _logger.LogWarning("LiveViewSaveSession: Time Process is running");

            // A drained bag stays in the dictionary until a later tick removes it. So the timer
            // stops no sooner than two ticks after the last rows were written.
            if (_bulkDatabulk.Count == 0)
            {
                lock (_sync)
                {
                    if (timer != null && _bulkDatabulk.Count == 0)
                    {
                        _logger.LogWarning("LiveViewSaveSession: Stopping the timer");
                        // Both -1 values stand for Timeout.Infinite, so no further callbacks are
                        // queued.
                        timer.Change(-1, -1);
                        timer.Dispose();

                        // set it to NULL so timer will be created again
                        timer = null;

                    }
                }
            }
            else
            {
				try
				{
					foreach (var bulkDataSet in _bulkDatabulk)
					{
						if (bulkDataSet.Value.IsEmpty)
						{
							lock (_sync)
							{
								// Checked again under the lock because Process may have added rows
								// since the first check.
								if (bulkDataSet.Value.IsEmpty)
									_bulkDatabulk.TryRemove(bulkDataSet);
							}
						}
						else
						{
							string finalDeviceData = "";
							// Large bags are drained without the lock in chunks of up to 1000
							// rows, one insert per chunk. For example, 2500 rows give inserts of
							// 1000, 1000 and 500. Rows added during the loop are drained in the
							// same pass.
							if (bulkDataSet.Value.Count > 1000) //Increasing the insert batch size based on number of records in the bag
							{
								while (!bulkDataSet.Value.IsEmpty) //Loop until all data is removed from the bag
								{
									var list = new List<string>();
									// i < 1000 is tested before TryTake, so no row is taken once
									// the chunk is full.
									for (int i = 0; i < 1000 && bulkDataSet.Value.TryTake(out var item); i++)
									{
										list.Add(item);
									}

									finalDeviceData = string.Join(",", list);
									InsightDB.LiveViewData.InsertBulkDeviceData(bulkDataSet.Key, finalDeviceData, sqlConnectionString);
								}
							}
							else
							{
								// The rows are joined and cleared under the same lock that Process
								// adds under, so no row is added between the two lines.
								lock (_sync)
								{
									finalDeviceData = string.Join(",", bulkDataSet.Value);
									bulkDataSet.Value.Clear();
								}
								InsightDB.LiveViewData.InsertBulkDeviceData(bulkDataSet.Key, finalDeviceData, sqlConnectionString);
							}

						}


					}

				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "LiveViewSaveSession: TimerProcess error");
				}
			}

            // The flag is reset on every path, including after a logged error, so the next tick
            // can run.
            Interlocked.Exchange(ref _running, 0);

        }
    }
}
