using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Data;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Properties;

namespace Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Services
{
    /// <inheritdoc cref="ISupportQueueService"/>
    public class SupportQueueService: ISupportQueueService
    {

        /// <summary>
        /// The default expiration for the queue IDs and queue data to store in cache.
        /// </summary>
        private static readonly TimeSpan defaultExpiration = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Longer expiration for disabled and deleted queues. We basically expect these to expire from cache only after somebody calls <see cref="DeleteSupportQueue"/>
        /// or in more rare cases when a queue is being viewed or managed by a Live Support user during all this time. 
        /// This way we spare a lot of unnecessary data load from SR ID generation procedure.
        /// </summary>
        private static readonly TimeSpan longerExpiration = TimeSpan.FromDays(365);

        /// <summary>
        /// The minimum allowed support request timeout of a queue.
        /// </summary>
        private static readonly int minTimeout = 1;

        /// <summary>
        /// The maximum allowed support request timeout of a queue.
        /// </summary>
        private static readonly int maxTimeout = 720;

        #region Cache Keys

        //We don't really provide user data isolation (although we do provide some), so we can use static keys. Another (more important) consideration is that this service is a singleton
        //so we can't use per-user keys anyway.

        /// <summary>
        /// The cache key for the queues cache. Assuming different queue info could be retrieved by different people from different portals, we don't want to store
        /// queues as a list in memory cache (because we can't properly return the correct subset of the data potentially changed by another thread in the meantime)
        /// so we store each queue in the cache individually, marking the queue IDs here. It is also the prefix of each individual queue's key.
        /// </summary>
        private static readonly string queuesIndicesKey = "SQ";

        /// <summary>
        /// Just a convenience method to get an individual support queue's cache key (prefixed with <see cref="queuesIndicesKey"/>)
        /// </summary>
        /// <param name="id">The support queue ID</param>
        /// <returns>Support queue cache key for the given ID</returns>
        private static string GetQueuesKey(int id) => $"{queuesIndicesKey}.{id}";

        #endregion


        #region Constructors and Fields

        private readonly ILogger<SupportQueueService> logger;
        private readonly ISupportQueueDataProvider supportQueueDataProvider;
        private readonly IMemoryCacheWrapper memoryCache;
        private readonly IMessagingService messagingService;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger">Depends on <see cref="ILogger"/></param>
        /// <param name="supportQueueDataProvider">Depends on <see cref="ISupportQueueDataProvider"/></param>
        /// <param name="memoryCache">Depends on <see cref="IMemoryCacheWrapper"/></param>
        /// <param name="messagingService">Depends on <see cref="IMessagingService"/></param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="logger"/>, <paramref name="memoryCache"/>,
        /// <paramref name="supportQueueDataProvider"/> or <paramref name="messagingService"/> are null.</exception>
        public SupportQueueService(ILogger<SupportQueueService> logger, ISupportQueueDataProvider supportQueueDataProvider, IMemoryCacheWrapper memoryCache, 
            IMessagingService messagingService)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.supportQueueDataProvider = supportQueueDataProvider ?? throw new ArgumentNullException(nameof(supportQueueDataProvider));
            this.memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
            this.messagingService = messagingService ?? throw new ArgumentNullException(nameof(messagingService));
        }

        #endregion


        #region ISupportQueueService Implementation

        /// <inheritdoc cref="ISupportQueueService.GetAllSupportQueues" />
        public async Task<List<SupportQueue>?> GetAllSupportQueues()
        {
            // Any failure is logged and reported as null, so callers cannot tell an error from
            // having no data.
            try
            {
                // The index set holds only queues that are not disabled, yet every queue is cached
                // one by one. This lets a later GetSupportQueue on a disabled queue be served from
                // cache without another database read.
                HashSet<int> indices = await memoryCache.GetOrCreateAsync(queuesIndicesKey, async entry =>
                {
                    List<SupportQueueData> queueDatas = await supportQueueDataProvider.GetAllAsync();
                    entry.AbsoluteExpirationRelativeToNow = defaultExpiration;
                    HashSet<int> indices = [];

                    //Cache each queue individually and keep only the indices of queues that are not disabled
                    foreach (SupportQueueData queueData in queueDatas)
                    {
                        await memoryCache.SetValue(GetQueuesKey(queueData.Id), queueData, defaultExpiration);
                        if (queueData.Status != SupportRequestQueueStatus.Disabled)
                            indices.Add(queueData.Id);
                    }
                    return indices;
                });

                //Load the queue infos of the indexed queues from cache
                List<SupportQueue> res = [];
                // An ID can be in the index while its own entry has expired, because the index and
                // each queue entry expire on separate clocks. Such IDs are fetched again in one
                // batch below rather than one by one.
                List<int> missingIds = []; //if they're missing, maybe we didn't call GetAll properly, or maybe we cached it loosing track of it, or maybe this id no longer exists that we inquire about.
                foreach (int id in CopyIndices(indices))
                {
                    SupportQueueData? data = memoryCache.GetValue<SupportQueueData>(GetQueuesKey(id));
                    if (data == null)
                        missingIds.Add(id);
                    else
                    {
                        SupportQueue? queue = data.ToModel();
                        if (queue != null)
                            res.Add(queue);
                    }
                }

                //For the missing ones (we should avoid this), load data from the database
                if (missingIds.Count > 0)
                {
                    // IDs the database no longer returns are left out of the result. They are not
                    // removed from the index.
                    List<SupportQueueData> items = await supportQueueDataProvider.GetAsync(missingIds);
                    foreach (SupportQueueData item in items)
                    {
                        await memoryCache.SetValue(GetQueuesKey(item.Id), item, defaultExpiration);
                        // The result order is not stable: IDs reloaded from the database come
                        // after the ones found in cache.
                        res.Add(item.ToModel()!);
                    }
                }

                //Done
                return res;
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to get support queues: got exception: {Ex}", ex);
                return null;
            }
        }

        /// <inheritdoc cref="ISupportQueueService.GetSupportQueue" />
        public async Task<SupportQueue?> GetSupportQueue(int queueId)
        {
            try
            {
                SupportQueueData? item = await memoryCache.GetOrCreateAsync(GetQueuesKey(queueId), async entry =>
                {
                    SupportQueueData? item = await supportQueueDataProvider.GetAsync(queueId);
                    // Disabled queues are kept for the longer expiration, and so are lookups that
                    // return no queue. This stops repeated lookups on such IDs from reaching the
                    // database each time.
                    entry.AbsoluteExpirationRelativeToNow = item?.Status == SupportRequestQueueStatus.Disabled ? longerExpiration: defaultExpiration;
                    return item;
                });
                return item?.ToModel();
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to get support queue with ID {Id}: got exception: {Ex}", queueId, ex);
                return null;
            }
        }

        /// <inheritdoc cref="ISupportQueueService.GetSupportQueueAndProfile" />
        public async Task<(SupportQueue?, int?, string?)> GetSupportQueueAndProfile(int queueId)
        {
            try
            {
                SupportQueueData? data = await supportQueueDataProvider.GetExtendedAsync(queueId);
                if (data != null)
                    //When viewing/editing queue, store it as regular cached item so that we can read it using the regular(fast) API
                    //not storing profile mc connection ID and filter which we don't cache.
                    await memoryCache.SetValue(GetQueuesKey(queueId), data, defaultExpiration);
                return (data?.ToModel(), data?.ProfileMcConnectionId, data?.ProfileFilter);
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to get support queue with ID {Id}: got exception: {Ex}", queueId, ex);
                return (null, null, null);
            }
        }

        /// <inheritdoc cref="ISupportQueueService.AddOrUpdateSupportQueue" />
        public async Task<(SupportQueue?, IEnumerable<string>?)> AddOrUpdateSupportQueue(SupportQueue supportQueue, int? mcConnectionId, string? filter)
        {
            ArgumentNullException.ThrowIfNull(supportQueue);

            //Validate (done by front-end as well)
            IEnumerable<string>? errors = await ValidateQueueSettings(supportQueue);
            // Validation errors return before anything is written to the database or the cache.
            if (errors != null)
                return (null, errors);

            //Get the existing queue, if this is an update and not an insert 
            SupportChannel? currentSupportChannel = supportQueue.Id == 0 ? null : (await GetSupportQueue(supportQueue.Id))?.SupportChannel;

            //Insert or update
            try
            {
                //Do add/update keeping in mind the status can't change (it's not visible in the UI)
                SupportQueueData data = SupportQueueData.FromModel(supportQueue);
                data.ProfileMcConnectionId = mcConnectionId;
                data.ProfileFilter = filter;
                // The provider's result replaces the built object, so the Id assigned by the
                // database on insert is the one used below for the index and the cache key.
                data = await supportQueueDataProvider.AddOrUpdateAsync(data);

                //Didn't work: return the error
                if (data == null)
                {
                    logger.LogError("Failed to add or update support queue: data provider returned null");
                    return (null, [Resources.SupportQueue_SqlError]);
                }

                //Update the index of queues
                if (supportQueue.Id == 0)
                    UpdateIndices(data.Id, true);

                //Update its entry in cache with the latest data from DB
                await memoryCache.SetValue(GetQueuesKey(data.Id), data, defaultExpiration);

                // A null status tells the other servers to drop their cached copy of the queue, so
                // they reload it in full on next read.
                await PublishQueueChanged(data.Id, null);

                return (data.ToModel(), null);
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to add or update support queue: got exception: {Ex}", ex);
                return (null, [Resources.SupportQueue_SqlError]);
            }
        }

        /// <inheritdoc cref="ISupportQueueService.EnableOrDisableSupportQueue" />
        public async Task<string?> EnableOrDisableSupportQueue(int queueId, bool enabled)
        {
            //Validate (done by front-end as well)
            if (!enabled && !await IsThereAnotherEnabledQueue(queueId))
            {
                logger.LogError("Can't disable last enabled queue");
                return Resources.SupportQueue_CannotDisableOrDelete;
            }

            //Update
            try
            {
                SupportQueueData? data = await supportQueueDataProvider.EnableOrDisableAsync(queueId, enabled);
                if (data == null)
                {
                    logger.LogError("Failed to enable/disable queue with ID {Id}", queueId);
                    return Resources.SupportQueue_SqlError;
                }

                logger.LogInformation("Support queue with ID {Id} marked as {EnabledDisabled}", queueId, enabled ? "enabled" : "disabled");

                //Update cached object
                await memoryCache.SetValue(GetQueuesKey(data.Id), data, defaultExpiration);

                // The new status is sent instead of null, so the other servers can update their
                // cached copy in place without reading the database.
                await PublishQueueChanged(queueId, data.Status);

                return null;
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to enable/disable queue with ID {Id}: got exception: {Ex}", queueId, ex);
                return Resources.SupportQueue_SqlError;
            }
        }

        /// <inheritdoc cref="ISupportQueueService.DeleteSupportQueue(int)" />
        public async Task<string?> DeleteSupportQueue(int queueId)
        {
            //Validate (done by front-end as well)
            if (!await IsThereAnotherEnabledQueue(queueId))
            {
                logger.LogError("Can't delete last enabled queue");
                return Resources.SupportQueue_CannotDisableOrDelete;
            }

            //Delete
            try
            {
                if (!await supportQueueDataProvider.DeleteAsync(queueId))
                {
                    logger.LogError("Failed to delete support queue with ID {Id}", queueId);
                    return Resources.SupportQueue_SqlError;
                }

                logger.LogInformation("Support queue with ID {Id} deleted", queueId);

                // Delete uses the Disabled status both in cache and in the published event.
                SupportRequestQueueStatus newStatus = SupportRequestQueueStatus.Disabled;

                //Update cached object and remove it from the list of queues.
                //Clear out all but status for 1 year, then it will just fall off the cache. The reason to keep it in cache for one year is to not keep hitting DB
                //to check if customer calls requesting SR ID generation
                await memoryCache.SetValue(GetQueuesKey(queueId), new SupportQueueData { Id = queueId, Status = newStatus }, longerExpiration);
                // The queue also leaves the index set here. If it stayed, GetAllSupportQueues
                // would find the status-only stub in cache and return it as a queue.
                UpdateIndices(queueId, false);

                // Deleted queues are announced as disabled, so the other servers also drop them
                // from their index.
                await PublishQueueChanged(queueId, newStatus);

                return null;
            }
            catch (Exception ex)
            {
                logger.LogError("Failed to delete support request queue with ID {Id}: got exception: {Ex}", queueId, ex);
                return Resources.SupportQueue_SqlError;
            }
        }

        /// <inheritdoc cref="ISupportQueueService.OnQueueChangedEvent" />
        public Task OnQueueChangedEvent(int queueId, SupportRequestQueueStatus? newStatus)
        {
            // This runs on every server, including the one that published the event, so each step
            // must be harmless when the change is already applied.
            if (newStatus != null)
            {
                //Queue updated
                SupportQueueData? queueData = memoryCache.GetValue<SupportQueueData>(GetQueuesKey(queueId));
                // The cached object is changed in place, so everyone holding that instance sees
                // the new status at once. Its expiration stays as it was.
                if (queueData != null)
                    queueData.Status = newStatus.Value;

                // Enabling adds the queue back to the index, so it reappears in
                // GetAllSupportQueues at once.
                //Queue disabled: update queue indices so that LS and UC don't see it
                UpdateIndices(queueId, newStatus != SupportRequestQueueStatus.Disabled);
            }
            else
            {
                //No status given: remove the cached queue
                memoryCache.Remove(GetQueuesKey(queueId));
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="ISupportQueueService.ValidateQueueSettings" />
        public async Task<IEnumerable<string>?> ValidateQueueSettings(SupportQueue newQueue)
        {
            ArgumentNullException.ThrowIfNull(newQueue);
            
            List<string> errors = [];

            if (string.IsNullOrWhiteSpace(newQueue.DisplayName))
            {
                logger.LogError("Queue name can't be empty or white space");
                errors.Add(Resources.SupportQueue_WhiteSpaceName);
            }
            if (string.IsNullOrWhiteSpace(newQueue.SrIdPrefix))
            {
                logger.LogError("Queue prefix can't be empty or white space");
                errors.Add(Resources.SupportQueue_WhiteSpacePrefix);
            }

            // If GetAllSupportQueues fails and returns null, the settings are reported as
            // not validated.
            List<SupportQueue>? existingQueuesInDb = await GetAllSupportQueues();
            if (existingQueuesInDb == null)
            {
                errors.Add(Resources.SupportQueue_SqlError);
                return errors;
            }
            // Disabling the last enabled queue is refused, so at least one queue stays enabled.
            // New queues (Id 0) skip the check, since they are not in the list yet.
            if (newQueue.Id != 0 && !newQueue.Enabled && !IsThereAnotherEnabledQueue(newQueue.Id, existingQueuesInDb))
            {
                //Check if we're disabling the last enabled queue (so that at least one queue is always available).
                //We check that by querying all enabled queues: if there are none, or if the only one is this one, then we can't disable this one
                logger.LogError("Can't disable last enabled queue");
                errors.Add(Resources.SupportQueue_CannotDisableOrDelete);
            }

            // Names and prefixes are compared with ordinal, case-sensitive comparison, so "Sales"
            // and "sales" both pass. Only queues in the index (not disabled) are checked.
            SupportQueue? duplicateName = existingQueuesInDb.FirstOrDefault(queue => queue.Id != newQueue.Id && newQueue.DisplayName?.Equals(queue.DisplayName, StringComparison.Ordinal) == true);
            if (duplicateName != null)
            {
                logger.LogError("Can't add/update queue: duplicate name ({Id})", duplicateName.Id);
                errors.Add(Resources.SupportQueue_DuplicateName);
            }

            SupportQueue? duplicatePrefix = existingQueuesInDb.FirstOrDefault(queue => queue.Id != newQueue.Id && newQueue.SrIdPrefix?.Equals(queue.SrIdPrefix, StringComparison.Ordinal) == true);
            if (duplicatePrefix != null)
            {
                logger.LogError("Can't add/update queue: duplicate ID prefix ({Id} / {Name})", duplicatePrefix.Id, duplicatePrefix.DisplayName);
                errors.Add(string.Format(Resources.SupportQueue_DuplicatePrefix, duplicatePrefix.DisplayName));
            }

            // Both bounds are inclusive: 1 through 720 are accepted.
            if (newQueue.SrTimeout < minTimeout || newQueue.SrTimeout > maxTimeout)
            {
                logger.LogError("Timeout must be between {MinTimeout} and {MaxTimeout}", minTimeout, maxTimeout);
                errors.Add(string.Format(Resources.SupportQueue_InvalidTimeout, minTimeout, maxTimeout));
            }

            // An empty list is never returned; null means the settings are valid.
            return errors.Count > 0 ? errors : null;
        }

        #endregion


        #region Implementation

        /// <summary>
        /// Checks whether any queue other than the given one is enabled.
        /// </summary>
        /// <param name="queueId">The ID of the queue to leave out of the check</param>
        /// <returns>True if another enabled queue exists</returns>
        private async Task<bool> IsThereAnotherEnabledQueue(int queueId)
        {
            // If loading fails, an empty list is used, so no other enabled queue is found and
            // disable or delete is refused.
            List<SupportQueue> existingQueues = await GetAllSupportQueues() ?? [];
            return IsThereAnotherEnabledQueue(queueId, existingQueues);
        }

        /// <summary>
        /// Checks whether any queue other than the given one is enabled in the given list.
        /// </summary>
        /// <param name="queueId">The ID of the queue to leave out of the check</param>
        /// <param name="queues">The queues to check</param>
        /// <returns>True if another enabled queue exists</returns>
        private bool IsThereAnotherEnabledQueue(int queueId, List<SupportQueue> queues)
            => queues.Any(queue => queue.Id != queueId && queue.Enabled);

        private async Task PublishQueueChanged(int queueId, SupportRequestQueueStatus? newStatus)
            => await messagingService.PublishAsync(new SupportQueueChangedEvent { QueueId = queueId, NewStatus = newStatus });

        private static int[] CopyIndices(HashSet<int> indices)
        {
            lock (indices)
                return [.. indices];
        }

        private void UpdateIndices(int queueId, bool add)
        {
            HashSet<int>? indices = memoryCache.GetValue<HashSet<int>>(queuesIndicesKey);
            if (indices == null)
                return;
            lock (indices)
            {
                if (add)
                    indices.Add(queueId);
                else
                    indices.Remove(queueId);
            }
        }
        #endregion
    }
}
