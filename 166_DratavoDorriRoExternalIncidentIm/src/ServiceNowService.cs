/*
 * Moves incident data between this service and a remote incident server's custom tables, reading
 * incident items, watermarks, device mappings, activities and session records, and pushing
 * devices, mappings, activities and file attachments. Each public method takes its access token
 * from the injected client's cached client-credentials call, keyed by the server's URL authority
 * or a given hostname. Bulk pushes send staging-table create operations through ExecuteBatch and
 * then read each operation's HttpStatus to sort items into successes and failures. Those per-item
 * outcomes are folded into a BulkSyncResult whose Success and Error summarise the whole push. A
 * process-wide semaphore caps how many attachment uploads run at once.
 */
using System.Globalization;
using Dratavo.DorriRo.ExternalIncident.Implementation.Models;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.HelpDesk.Service.Contracts.Device;
using DorriRo.Service.Ticket.Model;
using log4net;

namespace Dratavo.DorriRo.ExternalIncident.Implementation;

/// <summary>
/// Holds no per-call state beyond the injected client; the field lists, limits and attachment
/// semaphore are static and shared by every instance.
/// </summary>
internal class ServiceNowService : IServiceNowService
{
    private readonly IServiceNowClient _serviceNowClient;

    private static readonly ILog Logger = LogManager.GetLogger(typeof(ServiceNowService));

    /// <summary>
    /// Field list for the device mapping query: the mapping row's own sys_id plus device columns
    /// reached through device_reference. It has no manufacturer or model column, so GetDevices
    /// cannot fill those.
    /// </summary>
    private static readonly string[] DorriroDeviceTableFields =
    [
        "sys_id",
        "device_reference.sys_id",
        "device_reference.correlation_id",
        "device_reference.name",
        "device_reference.device_id",
        "device_reference.os_version",
        "device_reference.mac_address",
        "device_reference.device_group.name",
        "device_reference.path",
        "device_reference.serial_number"
    ];

    /// <summary>
    /// Columns requested from the combined activity and attachment table, with act_ columns for the
    /// activity and att_ columns for its attachment.
    /// </summary>
    private static readonly string[] ActivityTableFields =
    [
        "act_sys_id",
        "act_correlation_id",
        "act_active",
        "act_activity",
        "act_activity_time",
        "act_description",
        "act_user_reference",
        "act_incident_reference",
        "att_sys_id",
        "att_file_name",
        "att_size_bytes",
        "att_content_type"
    ];

    /// <summary>
    /// Serves both as the chunk size in PushAttachments and as the semaphore count below, so one
    /// call never has more than 10 uploads in flight.
    /// </summary>
    private const int AttachmentBatchSize = 10;
    /// <summary>
    /// Static, so the limit of 10 concurrent uploads holds across all instances and all concurrent
    /// PushAttachments calls in the process, not only within one call.
    /// </summary>
    private static readonly SemaphoreSlim AttachmentSemaphore = new(AttachmentBatchSize);
    /// <summary>
    /// Row limit passed to QueryTable for incident items and device mappings.
    /// </summary>
    private const int DefaultLimit = 1000;
    /// <summary>
    /// Higher row limit used only for the activity and attachment query.
    /// </summary>
    private const int ActivityLimit = 10_000;

    public ServiceNowService(IServiceNowClient serviceNowClient)
    {
        _serviceNowClient = serviceNowClient;
    }

    public async Task VerifyClientCredentials(string snHostname, string clientId, string clientSecret)
    {
        // Any failure surfaces as an exception from GetAppInformation; reaching the log line means
        // the token was issued and the version call succeeded.
        var version = await GetAppInformation(snHostname, clientId, clientSecret);
        Logger.InfoFormat("Validated access to {0}. SN App version: {1}, Platform version: {2}", snHostname, version.AppVersion, version.PlatformVersion);
    }

    public async Task<DorriRoAppVersionResponse> GetAppInformation(string snHostname, string clientId, string clientSecret)
    {
        // A whitespace-only value counts as missing and is reported as ArgumentNullException, not
        // ArgumentException.
        if (string.IsNullOrWhiteSpace(snHostname))
            throw new ArgumentNullException(nameof(snHostname));

        if (string.IsNullOrWhiteSpace(clientId))
            throw new ArgumentNullException(nameof(clientId));

        if (string.IsNullOrWhiteSpace(clientSecret))
            throw new ArgumentNullException(nameof(clientSecret));

        Logger.InfoFormat("Verifying credentials for {0}", snHostname);

        // Errors from getting the token are not caught here and propagate as thrown; only the
        // version call below is turned into InvalidCredentials.
        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(snHostname, clientId, clientSecret);
        Logger.InfoFormat("Received token with scope {0} for {1}", token.Scope, snHostname);
        try
        {
            return await _serviceNowClient.GetDorriRoAppVersion(snHostname, token.AccessToken);
        }
        catch (Exception ex)
        {
            // The full exception is logged before it is replaced, since the rethrown business
            // exception carries only the hostname.
            Logger.WarnFormat("Failed to obtain DorriRo app version using token: {0}", ex);
            throw ExternalIncidentBusinessLogicException.InvalidCredentials(snHostname);
        }
    }

    public async Task<IReadOnlyCollection<IncidentCiHardwareRecord>> GetIncidentCis(ExternalIncidentServer externalServer, string externalIncidentId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);

        Logger.DebugFormat("Getting cis associated with {0}", externalIncidentId);
            
        // Rows are filtered by taskci_task matching the external incident id, so an id with no
        // linked items yields an empty collection.
        var cis = await _serviceNowClient.QueryTable<IncidentCiHardwareRecord>(
            externalServer.Url.Authority,
            "x_dratavo_dorriro_task_ci_hardware",
            token.AccessToken,
            $"taskci_task={externalIncidentId}",
            DefaultLimit);
            
        Logger.InfoFormat("Received {0} associated  cis for incident {1} from server {2}",
            cis.Count, externalIncidentId, externalServer.Url);
        return cis;
    }

    public async Task<int> GetIncidentWatermark(ExternalIncidentServer externalServer, string externalIncidentId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);

        Logger.DebugFormat("Getting cis associated with {0}", externalIncidentId);
            
        // A limit of 1 asks for at most one watermark row; FirstOrDefault gives null when the
        // incident has none.
        var incidentWatermark = (await _serviceNowClient.QueryTable<IncidentWatermarkRecord>(
            externalServer.Url.Authority,
            "x_dratavo_dorriro_watermark",
            token.AccessToken,
            $"task={externalIncidentId}",
            1)).FirstOrDefault();
            
        Logger.InfoFormat("Received watermark info for incident {0} from server {1}", externalIncidentId, externalServer.Url);

        // No watermark row means 0. A stored value such as "42" returns 42, while non-integer text
        // makes int.Parse throw FormatException.
        return incidentWatermark == null ? 0 : int.Parse(incidentWatermark.Watermark);
    }

    public async Task<IReadOnlyCollection<DeviceDetailsRecord>> GetDevices(ExternalIncidentServer externalServer, string externalIncidentId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);

        Logger.DebugFormat("Getting devices associated with {0}", externalIncidentId);

        // The query joins two conditions with ^, so only mappings for this incident that are also
        // active=true come back.
        var mappings = await _serviceNowClient.QueryTable<DeviceMappingQueryRecord>(
            externalServer.Url.Authority,
            "x_dratavo_dorriro_device_mapping",
            token.AccessToken,
            $"incident_reference={externalIncidentId}^active=true",
            DefaultLimit,
            DorriroDeviceTableFields);
        Logger.InfoFormat("Received {0} device mappings for incident {1} from server {2}", 
            mappings.Count, 
            externalIncidentId,
            externalServer.Url);

        // Reshapes each mapping row into the device record type that callers use. Manufacturer and
        // ModelId are set to null because the field list never requests them.
        return mappings
            .Select(mappedDevice => new DeviceDetailsRecord
            {
                SysId = mappedDevice.SysId,
                CorrelationId = mappedDevice.CorrelationId,
                Name = mappedDevice.Name,
                DeviceId = mappedDevice.DeviceId,
                OsVersion = mappedDevice.OsVersion,
                Manufacturer = null,
                ModelId = null,
                MacAddress = mappedDevice.MacAddress,
                DeviceGroup = mappedDevice.DeviceGroup,
                DeviceGroupPath = mappedDevice.DeviceGroupPath,
                SerialNumber = mappedDevice.SerialNumber
            })
            .ToArray();
    }

    public async Task<BulkSyncResult> PushDevicesAndMappings(
        ExternalIncidentServer externalServer, 
        string externalIncidentId, 
        IReadOnlyCollection<DeviceModel> devices,
        string? externalSessionId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        // Runs before any network call, so a null devices collection fails here without requesting
        // a token.
        var (activeDevicesOperations, retiredDevicesOperations) = GenerateDevicesOperations(devices, externalSessionId);

        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);

        Logger.DebugFormat("Pushing batch of {0} active devices and {1} inactive devices to incident {2} in server {3}",
            activeDevicesOperations.Length, retiredDevicesOperations.Length, externalIncidentId, externalServer.Url);
            
        // Active creates and retire operations go in one batch. HttpStatus is read from the same
        // operation objects afterwards, so those objects must be kept and not rebuilt.
        await _serviceNowClient.ExecuteBatch(
            externalServer.Url.Authority, 
            token.AccessToken, 
            activeDevicesOperations.Cast<BatchOperation>().Concat(retiredDevicesOperations).ToArray());

        // Only devices whose create returned 201 Created get a mapping. Their ids are the
        // McDeviceId values placed in DeviceId by GenerateDevicesOperations.
        var activeDevicesIds = activeDevicesOperations
            .Where(syncResult => syncResult.HttpStatus == System.Net.HttpStatusCode.Created)
            .Select(dr => dr.ServiceNowTableRecord.DeviceId)
            .ToArray();
        // ToArray fixes each lazy mapper's result once, so the several later uses of these failure
        // lists do not enumerate the operations again.
        var failedDeviceResults = MapFailedDevicesResults(activeDevicesOperations).ToArray();
        var retiredDevicesResults = MapRetiredDevicesResults(retiredDevicesOperations).ToArray();

        Logger.InfoFormat(CultureInfo.InvariantCulture,
            "Sent requests to update devices in incident {0} server {1}. Active devices: {2}, Retired devices: {3}",
            externalIncidentId,
            externalServer,
            string.Join(",", activeDevicesOperations.Select(o => o.ServiceNowTableRecord.DeviceId)),
            string.Join(",", retiredDevicesOperations.Select(o => o.McDeviceId)));

        // When no device was created, no mapping batch is sent. An empty devices collection ends
        // here with Success true and no results.
        if (activeDevicesIds.Length == 0)
        {
            // Success depends only on failed active devices. Failed retirements are listed in
            // SyncResults but do not change Success or Error.
            var noMappingsResult = new BulkSyncResult
            {
                Success = failedDeviceResults.Length == 0,
                SyncResults = failedDeviceResults.Concat(retiredDevicesResults).ToArray()
            };
            if (failedDeviceResults.Length != 0)
            {
                noMappingsResult.Error = SyncFailReason.SomeDevicesAndMappingsFailed;
            }
            return noMappingsResult;
        }

        // Example: devices D1 and D2 created for incident INC5 give two mapping creates with
        // correlation ids "D1_INC5" and "D2_INC5".
        var mappingRequests = activeDevicesIds
            .Select(deviceId => new CreateTableRecordOperation<DeviceMappingRecord>(
                "x_dratavo_dorriro_device_mapping_staging",
                new DeviceMappingRecord
                {
                    IsActive = true,
                    CorrelationId = $"{deviceId}_{externalIncidentId}",
                    DeviceReference = deviceId,
                    IncidentReference = externalIncidentId,
                    SessionReference = externalSessionId
                }))
            .ToArray();

        // Fetched again through the cached call before the second batch, rather than reusing the
        // first token after the device batch has run.
        token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);

        Logger.DebugFormat("Pushing batch of {0} device mappings to incident {1} in server {2}",
            mappingRequests.Length, externalIncidentId, externalServer.Url);

        await _serviceNowClient.ExecuteBatch(externalServer.Url.Authority, token.AccessToken, mappingRequests);
        Logger.InfoFormat("Pushed batch of {0} device mappings to incident {1} in server {2}",
            mappingRequests.Length, externalIncidentId, externalServer.Url);

        // Mapping failures use the device id as ItemId, so a device can appear as a failed mapping
        // even though its device create succeeded.
        var failedMappingResults = MapFailedMappingsResults(mappingRequests).ToArray();
            
        // Successful devices are reported from the mapping step. A device counts as fully synced
        // only when its mapping also returned Created.
        var successfulDevicesResults = mappingRequests
            .Where(syncResult => syncResult.HttpStatus == System.Net.HttpStatusCode.Created)
            .Select(request => new SyncResult
            {
                Success = true,
                ItemId = request.ServiceNowTableRecord.DeviceReference
            }).ToArray();

        // Results list mapped devices first, then failed device creates, retirements and failed
        // mappings. Retirement outcomes again leave Success untouched.
        var overallBulkResult = new BulkSyncResult
        {
            Success = true,
            SyncResults = successfulDevicesResults.Concat(failedDeviceResults)
                .Concat(retiredDevicesResults)
                .Concat(failedMappingResults).ToArray()
        };
        if (failedDeviceResults.Length != 0 || failedMappingResults.Length != 0)
        {
            overallBulkResult.Success = false;
            // Example: 3 active devices with 1 failed create and 1 failed mapping gives
            // SomeDevicesAndMappingsFailed. With no failed create and 1 failed mapping it gives
            // SomeMappingsFailed.
            overallBulkResult.Error = failedDeviceResults.Length == 0
                ? SyncFailReason.SomeMappingsFailed
                : SyncFailReason.SomeDevicesAndMappingsFailed;
        }

        return overallBulkResult;
    }

    private static (CreateTableRecordOperation<DeviceDetailsRecord>[] ActiveDevices, RetireDeviceTableOperation[] RetiredDevices) GenerateDevicesOperations(IReadOnlyCollection<DeviceModel> devices, string? externalSessionId)
    {
        // Only IsActive true goes to the staging import set. Both the correlation id and DeviceId
        // are the McDeviceId, and the device group is taken from the device's Path.
        var activeDevices = devices
            .Where(d => d.IsActive is true)
            .Select(device => new CreateTableRecordOperation<DeviceDetailsRecord>(
                "x_dratavo_dorriro_device_staging_import_set",
                new DeviceDetailsRecord
                {
                    Name = device.DeviceName,
                    DeviceId = device.McDeviceId,
                    OsVersion = device.OSVersion,
                    Manufacturer = device.Manufacturer,
                    ModelId = device.Model,
                    MacAddress = device.MacAddress,
                    DeviceGroup = device.Path,
                    SerialNumber = device.HardwareSerialNumber,
                    CorrelationId = device.McDeviceId,
                    SessionReference = externalSessionId
                }))
            .ToArray();
        // A null IsActive is treated like false. Example: devices with IsActive true, null and
        // false give 1 create and 2 retire operations.
        var retiredDevices = devices
            .Where(d => d.IsActive is null || d.IsActive == false)
            .Select(d => new RetireDeviceTableOperation(d.McDeviceId))
            .ToArray();

        return (activeDevices, retiredDevices);
    }

    public async Task PushDeviceDisassociation(ExternalIncidentServer externalServer, string externalIncidentId,
        AssociatedDevice associatedDevice, string? externalSessionId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);

        Logger.DebugFormat("Pushing device disassociation of device {0} to incident {1} in server {2}",
            associatedDevice.McDeviceId, externalIncidentId, externalServer.Url);

        // A single record is sent, not a batch, so any failure comes back from CreateTableRecord
        // instead of being collected into a result.
        await _serviceNowClient.CreateTableRecord(
            externalServer.Url.Authority,
            "x_dratavo_dorriro_device_mapping_staging",
            token.AccessToken,
            new DeviceMappingRecord
            {
                IsActive = false,
                CorrelationId = $"{associatedDevice.McDeviceId}_{externalIncidentId}",
                DeviceReference = associatedDevice.McDeviceId,
                IncidentReference = externalIncidentId,
                SessionReference = externalSessionId
            });
    }

    public async Task<BulkSyncResult> PushActivityCreation(
        ExternalIncidentServer externalServer, 
        string externalIncidentId, 
        IReadOnlyCollection<ActivityEntity> activities, 
        bool syncFiles,
        Dictionary<string, bool> individualSyncOptions,
        string? externalSessionId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        // Built before the token is requested, so a failure in the per-type detail helpers below
        // stops the push before any network call.
        var activityRequests = activities.Select(activity =>
                new CreateTableRecordOperation<ActivityRecord>(
                    "x_dratavo_dorriro_activity_staging_import_set",
                    new ActivityRecord
                    {
                        ExternalUserId = activity.ExternalUserId,
                        Description = activity.Description,
                        Active = "true",
                        IncidentSysId = externalIncidentId,
                        CreationDate = activity.CreationDate.ToString(CultureInfo.InvariantCulture),
                        CorrelationId = activity.ReferenceId.ToString(),
                        Name = activity.ActivityType,
                        DeviceName = FetchActivityDeviceName(activity),
                        FileName = FetchActivityFileName(activity),
                        FileSize = FetchActivityFileSize(activity),
                        SessionReference = externalSessionId
                    }))
            .ToArray();

        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);

        Logger.DebugFormat("Pushing batch of {0} activities to incident {1} in server {2}",
            activityRequests.Length, externalIncidentId, externalServer.Url);

        // As with devices, each create's HttpStatus is read back from the request objects after
        // the batch.
        await _serviceNowClient.ExecuteBatch(externalServer.Url.Authority, token.AccessToken, activityRequests);

        var successfulActivities = activityRequests
            .Where(syncResult => syncResult.HttpStatus == System.Net.HttpStatusCode.Created)
            .Select(ar => ar.ServiceNowTableRecord.CorrelationId)
            .ToArray();

        var failedActivities = MapActivityFailuresToResults(activityRequests).ToArray();
        
        Logger.InfoFormat("Pushed batch of {0} activities to incident {1} in server {2}. Successful activities: {3}", 
            activityRequests.Length, externalIncidentId, externalServer.Url, successfulActivities.Length);
        
        // An empty activities collection also lands here and returns Success false with
        // SomeActivitiesAndAttachmentsFailed and no results.
        if (successfulActivities.Length == 0)
        {
            return new BulkSyncResult
            {
                Success = false,
                Error = SyncFailReason.SomeActivitiesAndAttachmentsFailed,
                SyncResults = failedActivities.ToArray()
            };
        }

        // Deferred query, enumerated once by ToArray when the result is built.
        var successfulActivitiesResults = activityRequests
            .Where(syncResult => syncResult.HttpStatus == System.Net.HttpStatusCode.Created)
            .Select(request => new SyncResult
            {
                Success = true,
                ItemId = request.ServiceNowTableRecord.CorrelationId
            });

        var overallBulkResult = new BulkSyncResult
        {
            Success = true,
            SyncResults = successfulActivitiesResults.Concat(failedActivities).ToArray()
        };
        // Any single failed create marks the whole push unsuccessful, even when most activities
        // succeeded.
        if (failedActivities.Length != 0)
        {
            overallBulkResult.Success = false;
            overallBulkResult.Error = SyncFailReason.SomeActivitiesAndAttachmentsFailed;
        }

        return overallBulkResult;
    }

    public async Task PushActivityDeletion(ExternalIncidentServer externalServer, string externalIncidentId, ActivityEntity activity, string? externalSessionId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);

        Logger.DebugFormat("Pushing activity delete {0} to incident {1} in server {2}",
            activity.ReferenceId, externalIncidentId, externalServer.Url);
            
        // Sent to the same staging import set as creation, with the same correlation id, so Active
        // "false" applies to the activity created earlier for that ReferenceId.
        await _serviceNowClient.CreateTableRecord(
            externalServer.Url.Authority,
            "x_dratavo_dorriro_activity_staging_import_set",
            token.AccessToken,
            new ActivityRecord
            {
                ExternalUserId = activity.ExternalUserId,
                Description = activity.Description,
                Active = "false",
                IncidentSysId = externalIncidentId,
                CreationDate = activity.CreationDate.ToString(CultureInfo.InvariantCulture),
                CorrelationId = activity.ReferenceId.ToString(),
                Name = activity.ActivityType,
                SessionReference = externalSessionId
            });
    }

    public async Task<BulkSyncResult> PushAttachments(
        ExternalIncidentServer externalServer, 
        IReadOnlyCollection<AttachmentActivityUpload> attachments)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);
        var tasks = new List<(Guid ActivityId, AttachmentRecord? AttachmentRecord, string ErrorMessage)>(attachments.Count);
        // Chunks are awaited one after another, so the next 10 uploads start only after every
        // upload in the current chunk has finished. Results keep input order because WhenAll keeps
        // order within a chunk and chunks are appended in sequence.
        foreach (var batch in attachments.Chunk(AttachmentBatchSize))
        {
            // Every upload shares the single token fetched above, whatever the number of chunks.
            var batchResults = await Task.WhenAll(batch.Select(async attachment =>
            {
                // Waits on the static semaphore, so uploads from other concurrent calls also count
                // against the limit of 10.
                await AttachmentSemaphore.WaitAsync();
                try
                {
                    var attachmentRecord = await _serviceNowClient.UploadFileAttachment(
                        externalServer.Url.Authority,
                        "x_dratavo_dorriro_activities",
                        token.AccessToken,
                        attachment.SysId,
                        attachment.FileName,
                        attachment.FileStream);

                    // An empty string stands for no error. Success is decided later by whether the
                    // record is null, not by this message.
                    return (attachment.ReferenceId, attachmentRecord, "");
                }
                catch (Exception ex)
                {
                    Logger.WarnFormat("Failed to upload attachment {0} for activity {1}, exception {2}",
                        attachment.FileName, attachment.ReferenceId, ex);
                    // Exceptions are caught per attachment, so one failed upload does not fault
                    // WhenAll or stop the others.
                    return (attachment.ReferenceId, null, ex.Message);
                }
                finally
                {
                    // Releasing in finally keeps the semaphore count right on both success and
                    // failure; a missed release would permanently shrink the shared pool.
                    AttachmentSemaphore.Release();
                }
            }));
            tasks.AddRange(batchResults);
        }
        
        var successfulAttachments = tasks.Where(r => r.AttachmentRecord is not null).ToArray();
        var failedAttachments = tasks.Where(r => r.AttachmentRecord is null).ToArray();
        // ItemId is the activity's ReferenceId, so all results for attachments of one activity
        // share the same id.
        var results = tasks.Select(result => new SyncResult
        {
            Success = result.AttachmentRecord is not null,
            ItemId = result.ActivityId.ToString(),
            Error = result.AttachmentRecord is null
                ? new SyncError
                {
                    ErroredType = SyncedItemType.Attachment,
                    StatusCode = System.Net.HttpStatusCode.BadGateway,
                    ErrorMessage = result.ErrorMessage
                }
                : null
        }).ToArray();
        Logger.InfoFormat("Pushed batch of {0} attachments in server {1}. Successful attachments {2}, failed attachments {3}", attachments.Count,
            externalServer.Url, successfulAttachments.Length, failedAttachments.Length);
        
        var overallBulkResult = new BulkSyncResult
        {
            Success = true,
            SyncResults = results
        };
        // Example: 4 attachments with 4 failures gives AllActivitiesAndAttachmentsFailed, and 1
        // failure gives SomeActivitiesAndAttachmentsFailed. An empty collection stays Success
        // true.
        if (failedAttachments.Length != 0)
        {
            overallBulkResult.Success = false;
            overallBulkResult.Error = successfulAttachments.Length == 0
                ? SyncFailReason.AllActivitiesAndAttachmentsFailed
                : SyncFailReason.SomeActivitiesAndAttachmentsFailed;
        }
        return overallBulkResult;
    }

    public async Task<IReadOnlyCollection<ActivityQueryRecord>> GetActivitiesAndAttachments(ExternalIncidentServer externalServer, string externalIncidentId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);

        Logger.DebugFormat("Getting activities associated with {0}", externalIncidentId);
            
        var activities = await _serviceNowClient.QueryTable<ActivityQueryRecord>(
            externalServer.Url.Authority,
            "x_dratavo_dorriro_activity_attachment",
            token.AccessToken,
            $"act_reference_sys_id={externalIncidentId}^act_reference_table_name=incident^act_active=true",
            ActivityLimit,
            ActivityTableFields);
            
        Logger.InfoFormat("Received {0} activities for incident {1} from server {2}",
            activities.Count, externalIncidentId, externalServer.Url);
        return activities;
    }
    public async Task<SessionRecord> GetSessionRecord(
    string snHostname,
    string clientId,
    string clientSecret,
    string sessionId)
    {
        // A null token is reported as invalid credentials. This method checks none of its
        // arguments before the call.
        var token = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            snHostname,
            clientId,
            clientSecret) ?? throw ExternalIncidentBusinessLogicException.InvalidCredentials(snHostname);

        var queryRecords = await _serviceNowClient.QueryTable<SessionRecord>(
               snHostname,
               "x_dratavo_dorriro_workbench_access_request",
               token.AccessToken,
               $"dorriro_session_id={sessionId}",
               1);

        // Returns the first matching session row. No match throws NoSuchObject with the session
        // id.
        return queryRecords.Count != 0 ? queryRecords.First() : throw ExternalIncidentBusinessLogicException.NoSuchObject(sessionId, sessionId, "Session");
    }

    private static IEnumerable<SyncResult> MapActivityFailuresToResults(IEnumerable<CreateTableRecordOperation<ActivityRecord>> attachmentRequests)
    {
        // Any status other than 201 Created counts as a failure, and the request's own status and
        // message are copied into the error.
        return attachmentRequests.Where(syncResult => syncResult.HttpStatus != System.Net.HttpStatusCode.Created)
            .Select(request => new SyncResult
            {
                Success = false,
                ItemId = request.ServiceNowTableRecord.CorrelationId,
                Error = new SyncError
                {
                    ErroredType = SyncedItemType.Activity,
                    StatusCode = request.HttpStatus,
                    ErrorMessage = request.ErrorMessage
                }
            });
    }

    private static IEnumerable<SyncResult> MapFailedDevicesResults(IEnumerable<CreateTableRecordOperation<DeviceDetailsRecord>> activeDevicesOperations)
    {
        // Failed device creates are identified by DeviceId, which holds the McDeviceId.
        return activeDevicesOperations.Where(syncResult => syncResult.HttpStatus != System.Net.HttpStatusCode.Created)
            .Select(request => new SyncResult
            {
                Success = false,
                ItemId = request.ServiceNowTableRecord.DeviceId,
                Error = new SyncError
                {
                    ErroredType = SyncedItemType.Device,
                    StatusCode = request.HttpStatus,
                    ErrorMessage = request.ErrorMessage
                }
            });
    }

    private static IEnumerable<SyncResult> MapFailedMappingsResults(IEnumerable<CreateTableRecordOperation<DeviceMappingRecord>> mappingRequests)
    {
        // Failed mappings are identified by DeviceReference, matching the ItemId used for
        // successful mappings.
        return mappingRequests.Where(syncResult => syncResult.HttpStatus != System.Net.HttpStatusCode.Created)
            .Select(request => new SyncResult
            {
                Success = false,
                ItemId = request.ServiceNowTableRecord.DeviceReference,
                Error = new SyncError
                {
                    ErroredType = SyncedItemType.Mapping,
                    StatusCode = request.HttpStatus,
                    ErrorMessage = request.ErrorMessage
                }
            });
    }

    private static IEnumerable<SyncResult> MapRetiredDevicesResults(IEnumerable<RetireDeviceTableOperation> retiredDevicesOperations)
    {
        // Retirements are judged against 200 OK, not 201 Created, and every retire operation
        // produces a result, successful or not.
        return retiredDevicesOperations.Select(d => new SyncResult
        {
            Success = d.HttpStatus == System.Net.HttpStatusCode.OK,
            ItemId = d.McDeviceId,
            Error = d.HttpStatus != System.Net.HttpStatusCode.OK
                        ? new SyncError
                        {
                            ErroredType = SyncedItemType.Device,
                            StatusCode = d.HttpStatus,
                            ErrorMessage = d.ErrorMessage
                        }
                    : null
        });
    }
    /// <summary>
    /// Only capture and snapshot activity types carry a device name. Every other type gives null,
    /// and that null is what goes into the activity record.
    /// </summary>
    private string FetchActivityDeviceName(ActivityEntity activity)
    {
        return activity.ActivityType switch
        {
            "devicescreenshot" or
            "devicevideo" or
            "devicelog" =>
                (activity.Details as DeviceCaptureActivityDetails).DeviceName,
            "devicesnapshot" =>
                (activity.Details as DeviceSnapshotActivityDetails).DeviceName,
            _ => null
        };
    }

    /// <summary>
    /// File activities report their own size. Screenshots and videos report the first captured
    /// file, and device logs the size of their zip. Sizes are written with the invariant culture.
    /// </summary>
    private string FetchActivityFileSize(ActivityEntity activity)
    {
        return activity.ActivityType switch
        {
            "attachment" or
            "oireport" or
            "oitable" =>
                (activity.Details as FileActivityDetails).FileSize.ToString(CultureInfo.InvariantCulture),
            "devicescreenshot" or
            "devicevideo" =>
                (activity.Details as DeviceCaptureActivityDetails).Files.First().FileSize.ToString(CultureInfo.InvariantCulture),
            "devicelog" =>
                (activity.Details as DeviceCaptureActivityDetails).ZipFileSize.ToString(CultureInfo.InvariantCulture),
            _ => null
        };
    }

    /// <summary>
    /// Follows the same type cases as the file size helper, so each activity's name and size come
    /// from the same file. Types without a file, including devicesnapshot, give null.
    /// </summary>
    private string FetchActivityFileName(ActivityEntity activity)
    {
        return activity.ActivityType switch
        {
            "attachment" or
            "oireport" or
            "oitable" =>
                (activity.Details as FileActivityDetails).FileName,
            "devicescreenshot" or
            "devicevideo" =>
                (activity.Details as DeviceCaptureActivityDetails).Files.First().FileName,
            "devicelog" =>
                (activity.Details as DeviceCaptureActivityDetails).ZipFileName,
            _ => null
        };
    }
}
