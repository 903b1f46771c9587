using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.SupportRequest;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.Properties;
using Dratavo.Mellerex.SupportRequestService.Implementation.Data;
using Dratavo.Mellerex.SupportRequestService.Implementation.Interfaces;

namespace Dratavo.Mellerex.SupportRequestService.Implementation.Services;

/// <summary>
/// Support queue service implementation
/// </summary>
public class SupportQueueService : ISupportQueueService
{
	private static readonly TimeSpan _activeQueueExpiration = TimeSpan.FromMinutes(30);
	private static readonly TimeSpan _disabledQueueExpiration = TimeSpan.FromDays(365);

	private static readonly string _cacheKeyPrefix = "SQ";
	private static readonly int _minTimeout = 1;
	private static readonly int _maxTimeout = 12 * 60;

	private readonly ILogger<SupportQueueService> _logger;
	private readonly ISupportQueueDataProvider _supportQueueDataProvider;
	private readonly IMemoryCacheWrapper _memoryCache;
	private readonly IMessagingService _messagingService;

	public SupportQueueService(ILogger<SupportQueueService> logger, ISupportQueueDataProvider supportQueueDataProvider, IMemoryCacheWrapper memoryCache, IMessagingService messagingService)
	{
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		_supportQueueDataProvider = supportQueueDataProvider ?? throw new ArgumentNullException(nameof(supportQueueDataProvider));
		_memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
		_messagingService = messagingService ?? throw new ArgumentNullException(nameof(messagingService));
	}

	/// <inheritdoc />
	public async Task<List<SupportQueue>?> GetAllSupportQueues()
	{
		try
		{
			var allQueuesIds = await _memoryCache.GetOrCreateAsync(_cacheKeyPrefix, async entry =>
			{
				// Get the all support queue data from the data provider and add it to the cache
				var allQueues = await _supportQueueDataProvider.GetAllAsync();

				// Set expiration of the cached list of queue IDs
				entry.AbsoluteExpirationRelativeToNow = _activeQueueExpiration;

				var queueIds = new HashSet<int>();
				foreach (var queue in allQueues)
				{
					await _memoryCache.Set(AssembleQueueCacheId(queue.Id), queue, _activeQueueExpiration);
					if (queue.Status != SupportRequestQueueStatus.Disabled)
					{
						queueIds.Add(queue.Id);
					}
				}
				return queueIds;
			});

			var result = new List<SupportQueue>();
			var ids = new List<int>();

			// Try getting queue instances from cache first
			foreach (var queueId in CopyQueueIds(allQueuesIds!))
			{
				var queueData = _memoryCache.Get<SupportQueueData>(AssembleQueueCacheId(queueId));
				if (queueData == null)
				{
					ids.Add(queueId);
				}
				else
				{
					// Support queue cache must contain only active queues, so there should be no nulls
					var queue = queueData.ToModel();
					if (queue != null)
					{
						result.Add(queue);
					}
				}
			}

			// If memory cache is outdated, load missing data from DB and add it to the cache
			if (ids.Count > 0)
			{
				var queuesMissingFromCache = await _supportQueueDataProvider.GetAsync(ids);
				foreach (var queue in queuesMissingFromCache)
				{
					await _memoryCache.Set(AssembleQueueCacheId(queue.Id), queue, _activeQueueExpiration);
					result.Add(queue.ToModel()!); // This list will never contain null ids, fine to add directly
				}
			}
			return result;
		}
		catch (Exception ex)
		{
			_logger.LogError("Failed to get support queues: got exception: {Ex}", ex);
			return null;
		}
	}

	/// <inheritdoc />
	public async Task<SupportQueue?> GetSupportQueue(int queueId)
	{
		try
		{
			// Try getting from memory cache, if there is no cache, get from database
			var queueData = await _memoryCache.GetOrCreateAsync(AssembleQueueCacheId(queueId), async entry =>
			{
				var cachedQueue = await _supportQueueDataProvider.GetAsync(queueId);

				// Apply expiration according to whether the queue is disabled or not
				entry.AbsoluteExpirationRelativeToNow = cachedQueue != null && cachedQueue.Status == SupportRequestQueueStatus.Disabled
					? _disabledQueueExpiration
					: _activeQueueExpiration;
				return cachedQueue;
			});
			return queueData?.ToModel();
		}
		catch (Exception ex)
		{
			_logger.LogError("Failed to get support queue with ID {Id}: got exception: {Ex}", queueId, ex);
			return null;
		}
	}

	/// <inheritdoc />
	public async Task<(SupportQueue? Queue, int? McConnectionId, string? Filter)> GetSupportQueueAndProfile(int queueId)
	{
		try
		{
			var data = await _supportQueueDataProvider.GetExtendedAsync(queueId, CancellationToken.None);
			if (data != null)
			{
				// Update cache if source data has been loaded
				await _memoryCache.Set(AssembleQueueCacheId(queueId), data, _activeQueueExpiration);
			}
			return (data?.ToModel(), data?.ProfileMcConnectionId, data?.ProfileFilter);
		}
		catch (Exception ex)
		{
			_logger.LogError("Failed to get support queue with ID {Id}: got exception: {Ex}", queueId, ex);
			return (null, default, null);
		}
	}

	/// <inheritdoc />
	public async Task<(SupportQueue? Queue, IEnumerable<string>? Errors)> AddOrUpdateSupportQueue(SupportQueue supportQueue, int? mcConnectionId, string? filter)
	{
		ArgumentNullException.ThrowIfNull(supportQueue, nameof(supportQueue));

		// Check for common errors and return early if found
		var errors = await ValidateQueueSettings(supportQueue);
		if (errors != null)
		{
			return (null, errors);
		}

		// If updating existing queue - get its current support channel
		SupportChannel? oldChannel = supportQueue.Id == 0 ? default : (await GetSupportQueue(supportQueue.Id))?.SupportChannel;
		try
		{
			// Save queue data to the database
			var data = SupportQueueData.FromModel(supportQueue);
			data.ProfileMcConnectionId = mcConnectionId;
			data.ProfileFilter = filter;
			data = await _supportQueueDataProvider.AddOrUpdateAsync(data);
			if (data == null)
			{
				_logger.LogError("Failed to add or update support queue: data provider returned null");
				return (null, new[] { Resources.SupportQueue_SqlError });
			}

			// When creating a new queue - add its ID to the list of "all queues" in cache
			if (supportQueue.Id == 0)
			{
				UpdateQueueIds(data.Id, true);
			}

			// Update cached queue data
			await _memoryCache.Set(AssembleQueueCacheId(data.Id), data, _activeQueueExpiration);
			await PublishQueueChangedEvent(data.Id, null); // No status changed - should clear cache only

			return (data.ToModel(), null);
		}
		catch (Exception ex)
		{
			_logger.LogError("Failed to add or update support queue: got exception: {Ex}", ex);
			return (null, new[] { Resources.SupportQueue_SqlError });
		}
	}

	/// <inheritdoc />
	public async Task<string?> EnableOrDisableSupportQueue(int queueId, bool enabled)
	{
		// Check for conflict - since this is disable check, trying to enable queue will skip this check
		if (!enabled && !await IsDuplicateQueue(queueId))
		{
			_logger.LogError("Can't disable last enabled queue");
			return Resources.SupportQueue_CannotDisableOrDelete;
		}

		// Mark queue as enabled or disabled in database
		try
		{
			var data = await _supportQueueDataProvider.EnableOrDisableAsync(queueId, enabled);
			if (data == null)
			{
				_logger.LogError("Failed to enable/disable queue with ID {Id}", queueId);
				return Resources.SupportQueue_SqlError;
			}

			// Update cache and let everyone in the cluster know queue's state changed
			_logger.LogInformation("Support queue with ID {Id} marked as {EnabledDisabled}", queueId, enabled ? "enabled" : "disabled");
			await _memoryCache.Set(AssembleQueueCacheId(data.Id), data, _activeQueueExpiration);
			await PublishQueueChangedEvent(queueId, data.Status);

			return null;
		}
		catch (Exception ex)
		{
			_logger.LogError("Failed to enable/disable queue with ID {Id}: got exception: {Ex}", queueId, ex);
			return Resources.SupportQueue_SqlError;
		}
	}

	/// <inheritdoc />
	public async Task<string?> DeleteSupportQueue(int queueId)
	{
		// Check for conflict
		if (!await IsDuplicateQueue(queueId))
		{
			_logger.LogError("Can't delete last enabled queue");
			return Resources.SupportQueue_CannotDisableOrDelete;
		}

		// Mark queue as deleted in database
		try
		{
			var deleted = await _supportQueueDataProvider.DeleteAsync(queueId);
			if (!deleted)
			{
				_logger.LogError("Failed to delete support queue with ID {Id}", queueId);
				return Resources.SupportQueue_SqlError;
			}

			// Let everyone in the cluster know queue was deleted
			// Keep element in cache to prevent it from being automatically loaded by GetSupportQueue
			_logger.LogInformation("Support queue with ID {Id} deleted", queueId);
			var newStatus = SupportRequestQueueStatus.Disabled;

			// Create new instance to avoid making other instances work on same object
			await _memoryCache.Set(AssembleQueueCacheId(queueId), new SupportQueueData { Id = queueId, Status = newStatus }, _disabledQueueExpiration);
			UpdateQueueIds(queueId, false);
			await PublishQueueChangedEvent(queueId, newStatus);

			return null;
		}
		catch (Exception ex)
		{
			_logger.LogError("Failed to delete support request queue with ID {Id}: got exception: {Ex}", queueId, ex);
			return Resources.SupportQueue_SqlError;
		}
	}

	/// <inheritdoc />
	public Task OnQueueChangedEvent(int queueId, SupportRequestQueueStatus? newStatus)
	{
		// If known status - just update cache
		// Don't remove from cache to avoid cache misses with complete database query
		if (newStatus.HasValue)
		{
			var queueData = _memoryCache.Get<SupportQueueData>(AssembleQueueCacheId(queueId));
			if (queueData != null)
			{
				queueData.Status = newStatus.Value;
			}
			// Remove disabled queues from the list of all queues and add enabled ones back - they need to be there for the background listener
			UpdateQueueIds(queueId, newStatus != SupportRequestQueueStatus.Disabled);
		}
		else
		{
			// Unknown status means removing queue from cache, usually as a result of local operation. Queue must always be removed from memory cache
			// Disabled queues only stay in memory cache for a maximum of 365 days
			_memoryCache.Remove(AssembleQueueCacheId(queueId));
		}
		return Task.CompletedTask;
	}

	/// <inheritdoc />
	public async Task<IEnumerable<string>?> ValidateQueueSettings(SupportQueue newQueue)
	{
		ArgumentNullException.ThrowIfNull(newQueue, nameof(newQueue));

		// Check for common errors - white space, duplicate channel, timeout range
		var errors = new List<string>();
		if (string.IsNullOrWhiteSpace(newQueue.DisplayName))
		{
			_logger.LogError("Queue name can't be empty or white space");
			errors.Add(Resources.SupportQueue_WhiteSpaceName);
		}

		if (string.IsNullOrWhiteSpace(newQueue.SrIdPrefix))
		{
			_logger.LogError("Queue prefix can't be empty or white space");
			errors.Add(Resources.SupportQueue_WhiteSpacePrefix);
		}

		var allQueues = await GetAllSupportQueues();
		if (allQueues == null)
		{
			errors.Add(Resources.SupportQueue_SqlError);
			return errors;
		}

		if (newQueue.Id != 0 && !newQueue.Enabled && !IsDuplicateQueue(newQueue.Id, allQueues))
		{
			_logger.LogError("Can't disable last enabled queue");
			errors.Add(Resources.SupportQueue_CannotDisableOrDelete);
		}

		var duplicateQueue = allQueues.FirstOrDefault(queue => queue.Id != newQueue.Id && newQueue.DisplayName?.Equals(queue.DisplayName, StringComparison.Ordinal) == true);
		if (duplicateQueue != null)
		{
			_logger.LogError("Can't add/update queue: duplicate name ({Id})", duplicateQueue.Id);
			errors.Add(Resources.SupportQueue_DuplicateName);
		}

		duplicateQueue = allQueues.FirstOrDefault(queue => queue.Id != newQueue.Id && newQueue.SrIdPrefix?.Equals(queue.SrIdPrefix, StringComparison.Ordinal) == true);
		if (duplicateQueue != null)
		{
			_logger.LogError("Can't add/update queue: duplicate ID prefix ({Id} / {Name})", duplicateQueue.Id, duplicateQueue.DisplayName);
			errors.Add(string.Format(Resources.SupportQueue_DuplicatePrefix, duplicateQueue.DisplayName));
		}

		if (newQueue.SrTimeout < _minTimeout || newQueue.SrTimeout > _maxTimeout)
		{
			_logger.LogError("Timeout must be between {MinTimeout} and {MaxTimeout}", _minTimeout, _maxTimeout);
			errors.Add(string.Format(Resources.SupportQueue_InvalidTimeout, _minTimeout, _maxTimeout));
		}

		return errors.Count > 0 ? errors : null;
	}

	/// <summary>
	/// Assembles SR cache ID by adding prefix to current queue ID
	/// </summary>
	private static string AssembleQueueCacheId(int id) => $"{_cacheKeyPrefix}.{id}";

	/// <summary>
	/// Checks whether there are other enabled queues besides given queue ID
	/// </summary>
	/// <param name="queueId">Queue ID to be checked for duplicate when filtering list of all queues</param>
	/// <returns>True if there are other enabled queue besides given queue ID</returns>
	private async Task<bool> IsDuplicateQueue(int queueId)
	{
		// Get list of all existing queues to check whether it's ok to disable/delete the required queue (must have another working queue)
		var allQueues = await GetAllSupportQueues();
		return IsDuplicateQueue(queueId, allQueues ?? []);
	}

	private bool IsDuplicateQueue(int queueId, List<SupportQueue> allQueues)
	{
		return allQueues.Any(queue => queue.Id != queueId && queue.Enabled);
	}

	/// <summary>
	/// Copies the cached set of queue IDs under its lock, as other requests change it
	/// </summary>
	private static int[] CopyQueueIds(HashSet<int> queueIds)
	{
		lock (queueIds)
		{
			return [.. queueIds];
		}
	}

	/// <summary>
	/// Adds a queue ID to, or removes it from, the cached set of queue IDs under its lock
	/// </summary>
	private void UpdateQueueIds(int queueId, bool add)
	{
		var queueIds = _memoryCache.Get<HashSet<int>>(_cacheKeyPrefix);
		if (queueIds == null)
		{
			return;
		}

		lock (queueIds)
		{
			if (add)
			{
				queueIds.Add(queueId);
			}
			else
			{
				queueIds.Remove(queueId);
			}
		}
	}

	/// <summary>
	/// Sends messaging service support queue changed event
	/// </summary>
	/// <param name="queueId">Support queue ID</param>
	/// <param name="newStatus">New support queue status</param>
	private async Task PublishQueueChangedEvent(int queueId, SupportRequestQueueStatus? newStatus)
	{
		await _messagingService.PublishAsync(new SupportQueueChangedEvent { QueueId = queueId, NewStatus = newStatus });
	}
}
