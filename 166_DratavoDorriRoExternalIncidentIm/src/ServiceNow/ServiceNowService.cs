/*
 * Syncs incident data between this system and a ServiceNow instance: it verifies client
 * credentials, reads incident CIs, watermarks, device mappings, activities and session records
 * from scoped tables, and pushes devices, mappings, activities and attachments. Every public call
 * first obtains a cached OAuth token for the server's URL authority, then hands that token to the
 * client for a table query, a single record creation or a batch. The push methods build operation
 * objects, pass them to ExecuteBatch, and then read the HttpStatus and ErrorMessage left on each
 * operation to build per-item SyncResult entries inside a BulkSyncResult. Device pushes run in two
 * phases, devices first and then mappings only for devices created in the first phase. Attachment
 * uploads go through a static semaphore shared by all instances, so at most ten uploads run at
 * once across concurrent calls.
 */
using System.Globalization;
using System.Net;
using Dratavo.DorriRo.ExternalIncident.Implementation.Models;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;

/// <summary>
/// Takes the client through a primary constructor and keeps no per-call state of its own; the only
/// shared mutable state is the static upload semaphore.
/// </summary>
internal class ServiceNowService(IServiceNowClient serviceNowClient) : IServiceNowService
{
    private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ServiceNowService));
    /// <summary>
    /// Column list passed to QueryTable in GetDevices to restrict the returned fields; the dotted
    /// names use ServiceNow dot-walking to read columns of the device record referenced by each
    /// mapping row.
    /// </summary>
    private static readonly string[] _deviceMappingFields =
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
    /// Column list for GetActivitiesAndAttachments; the act_ prefixed names are activity columns
    /// and the att_ prefixed names are attachment columns of the same result row.
    /// </summary>
    private static readonly string[] ActivityFields =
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
    /// Result limit passed to QueryTable for both the incident CI query and the device mapping
    /// query.
    /// </summary>
    private const int IncidentCiMaxResults = 1_000;
    /// <summary>
    /// Result limit for the activity and attachment query, ten times larger than the CI limit.
    /// </summary>
    private const int ActivityMaxResults = 10_000;
    /// <summary>
    /// Serves both as the chunk size in PushAttachments and as the semaphore's initial count.
    /// </summary>
    private const int UploadAttachmentMaxConcurrent = 10;

    // Limit the total amount of concurrent uploads
    // Because this service is used as a singleton,
    // this semaphore may be held between calls
    // so the semaphore works also in parallel calls
    private static readonly SemaphoreSlim _semaphore = new(UploadAttachmentMaxConcurrent);
    private readonly IServiceNowClient _serviceNowClient = serviceNowClient;

    /// <summary>
    /// Succeeds by returning without throwing; the version data is only logged, and any failure
    /// surfaces as the exception thrown by the shared helper.
    /// </summary>
    public async Task VerifyClientCredentials(string snHostname, string clientId, string clientSecret)
    {
        var dorriroAppVersion = await GetDorriRoAppVerisionUsingCredentials(snHostname, clientId, clientSecret);

        _logger.InfoFormat("Validated access to {0}. SN App version: {1}, Platform version: {2}", snHostname, dorriroAppVersion.AppVersion, dorriroAppVersion.PlatformVersion);
    }

    /// <summary>
    /// Runs the same credential check as VerifyClientCredentials but returns the app and platform
    /// version to the caller instead of logging it.
    /// </summary>
    public async Task<DorriRoAppVersionResponse> GetAppInformation(string snHostname, string clientId, string clientSecret)
    {
        return await GetDorriRoAppVerisionUsingCredentials(snHostname, clientId, clientSecret);
    }

    /// <summary>
    /// Validates all three inputs, fetches a token, then calls the app version endpoint with it;
    /// the token must come first because the version call needs the access token.
    /// </summary>
    private async Task<DorriRoAppVersionResponse> GetDorriRoAppVerisionUsingCredentials(string snHostname, string clientId, string clientSecret)
    {
        if (string.IsNullOrWhiteSpace(snHostname))
        {
            // Whitespace-only values are rejected here too, and they raise ArgumentNullException
            // rather than ArgumentException.
            throw new ArgumentNullException(nameof(snHostname));
        }
        if (string.IsNullOrWhiteSpace(clientId))
        {
            throw new ArgumentNullException(nameof(clientId));
        }
        if (string.IsNullOrWhiteSpace(clientSecret))
        {
            throw new ArgumentNullException(nameof(clientSecret));
        }

        _logger.InfoFormat("Verifying credentials for {0}", snHostname);
        // The token request sits outside the try block, so its failures propagate unchanged; only
        // failures of the version call are turned into InvalidCredentials.
        var oAuthToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(snHostname, clientId, clientSecret);
        _logger.InfoFormat("Received token with scope {0} for {1}", oAuthToken.Scope, snHostname);
        try
        {
            return await _serviceNowClient.GetDorriRoAppVersion(snHostname, oAuthToken.AccessToken);
        }
        catch (Exception serviceEx)
        {
            _logger.WarnFormat("Failed to obtain DorriRo app version using token: {0}", serviceEx);
            throw ExternalIncidentBusinessLogicException.InvalidCredentials(snHostname);
        }
    }

    /// <summary>
    /// Reads the CI hardware rows whose taskci_task column equals the incident id and returns them
    /// unchanged. Url.Authority is the host plus any non-default port, and it serves as both the
    /// token cache key and the target host.
    /// </summary>
    public async Task<IReadOnlyCollection<IncidentCiHardwareRecord>> GetIncidentCis(ExternalIncidentServer externalServer, string externalIncidentId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(externalServer.Url.Authority, externalServer.ClientId, externalServer.ClientSecret);
        _logger.DebugFormat("Getting cis associated with {0}", externalIncidentId);
        // The incident id goes straight into the encoded query, so the filter matches exactly that
        // task value.
        var incidentCiRecords = await _serviceNowClient.QueryTable<IncidentCiHardwareRecord>(externalServer.Url.Authority,
            "x_dratavo_dorriro_task_ci_hardware",
            authToken.AccessToken,
            $"taskci_task={externalIncidentId}",
            IncidentCiMaxResults);
        _logger.InfoFormat("Received {0} associated  cis for incident {1} from server {2}", incidentCiRecords.Count, externalIncidentId, externalServer.Url);
        return incidentCiRecords;
    }

    /// <summary>
    /// Returns the incident's stored watermark number, or 0 when no watermark row exists for the
    /// task. Only one row is requested, so at most one value is read.
    /// </summary>
    public async Task<int> GetIncidentWatermark(ExternalIncidentServer externalServer, string externalIncidentId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(
            externalServer.Url.Authority,
            externalServer.ClientId,
            externalServer.ClientSecret);

        _logger.DebugFormat("Getting cis associated with {0}", externalIncidentId);
        var watermark = (await _serviceNowClient
            .QueryTable<IncidentWatermarkRecord>(externalServer.Url.Authority,
                "x_dratavo_dorriro_watermark",
                authToken.AccessToken,
                $"task={externalIncidentId}",
                1))
            .FirstOrDefault();
        _logger.InfoFormat("Received watermark info for incident {0} from server {1}", externalIncidentId, externalServer.Url);
        if (watermark == null)
        {
            return 0;
        }
        // The stored value is text; for example "42" becomes 42, and text that is not an integer
        // makes int.Parse throw FormatException.
        return int.Parse(watermark.Watermark);
    }

    /// <summary>
    /// Reads the active device mappings of the incident, where ^ joins the two conditions with AND
    /// in the encoded query, and flattens each row into a DeviceDetailsRecord.
    /// </summary>
    public async Task<IReadOnlyCollection<DeviceDetailsRecord>> GetDevices(ExternalIncidentServer externalServer, string externalIncidentId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(externalServer.Url.Authority, externalServer.ClientId, externalServer.ClientSecret);

        _logger.DebugFormat("Getting devices associated with {0}", externalIncidentId);
        var mappedDevices = await _serviceNowClient.QueryTable<DeviceMappingQueryRecord>(externalServer.Url.Authority,
            "x_dratavo_dorriro_device_mapping",
            authToken.AccessToken,
            $"incident_reference={externalIncidentId}^active=true",
            IncidentCiMaxResults,
            _deviceMappingFields);
        _logger.InfoFormat("Received {0} device mappings for incident {1} from server {2}", mappedDevices.Count, externalIncidentId, externalServer.Url);

        return mappedDevices.Select(mappedDevice => new DeviceDetailsRecord
        {
            SysId = mappedDevice.SysId,
            CorrelationId = mappedDevice.CorrelationId,
            Name = mappedDevice.Name,
            DeviceId = mappedDevice.DeviceId,
            OsVersion = mappedDevice.OsVersion,
            Manufacturer = null, // Unused field
            ModelId = null, // Unused field
            MacAddress = mappedDevice.MacAddress,
            DeviceGroup = mappedDevice.DeviceGroup,
            DeviceGroupPath = mappedDevice.DeviceGroupPath,
            SerialNumber = mappedDevice.SerialNumber
        }).ToArray();
    }

    /// <summary>
    /// Pushes the devices in two batches. The first creates active devices in the device staging
    /// import set and retires the inactive ones. The second creates incident mappings only for
    /// devices whose creation returned 201. The result merges successful mappings, failed devices,
    /// all retired device outcomes and failed mappings.
    /// </summary>
    public async Task<BulkSyncResult> PushDevicesAndMappings(ExternalIncidentServer externalServer, string externalIncidentId, IReadOnlyCollection<DeviceModel> devices, string externalSessionId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        // Splitting happens before the token is fetched, so a null devices collection throws from
        // LINQ before any remote call.
        var (activeDevicesOperations, retiredDevicesOperations) = GetOperationRequests(devices, externalSessionId);
        var authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(externalServer.Url.Authority, externalServer.ClientId, externalServer.ClientSecret);
        _logger.DebugFormat(
            "Pushing batch of {0} active devices and {1} inactive devices to incident {2} in server {3}",
            activeDevicesOperations.Length,
            retiredDevicesOperations.Length,
            externalIncidentId,
            externalServer.Url);

        // Both kinds of operation go into one batch, active devices first. Cast lifts the generic
        // create operations to BatchOperation so the two arrays can be spread into a single
        // collection.
        await _serviceNowClient.ExecuteBatch(externalServer.Url.Authority, authToken.AccessToken, [.. activeDevicesOperations.Cast<BatchOperation>(), .. retiredDevicesOperations]);

        // Only 201 Created counts as a successful device creation; only these device ids get a
        // mapping in the second phase.
        var activeDevicesWithSuccessResponse = activeDevicesOperations
            .Where(syncResult => syncResult.HttpStatus == HttpStatusCode.Created)
            .Select(dr => dr.ServiceNowTableRecord.DeviceId)
            .ToArray();
        // Every active operation whose status is anything other than 201 becomes a failed Device
        // result with the status and message recorded on it.
        var failedDeviceResults = GetFailedDeviceSyncResults(activeDevicesOperations).ToArray();
        var retiredDevicesResults = GetRetiredDevicesSyncResults(retiredDevicesOperations).ToArray();
        _logger.InfoFormat(CultureInfo.InvariantCulture,
            "Sent requests to update devices in incident {0} server {1}. Active devices: {2}, Retired devices: {3}",
            externalIncidentId,
            externalServer,
            string.Join(",", activeDevicesOperations.Select(o => o.ServiceNowTableRecord.DeviceId)),
            string.Join(",", retiredDevicesOperations.Select(o => o.McDeviceId))
        );

        // With no active device created, no mappings are attempted. The result then lists failed
        // active devices and every retired device. Two cases lead here: an input with only retired
        // devices, or an empty input. It fails only when an active device failed.
        if (activeDevicesWithSuccessResponse.Length == 0)
        {
            return new BulkSyncResult
            {
                Success = failedDeviceResults.Length == 0,
                Error = failedDeviceResults.Length == 0 ? null : SyncFailReason.SomeItemFail,
                SyncResults = failedDeviceResults.Concat(retiredDevicesResults).ToArray()
            };
        }

        // Each mapping's correlation id joins device and incident ids, for example device "D1" and
        // incident "INC1" give "D1_INC1". PushDeviceDisassociation builds the same key, so both
        // refer to the same device and incident pair.
        var mappingRequests = activeDevicesWithSuccessResponse
            .Select(deviceId =>
                new CreateTableRecordOperation<DeviceMappingRecord>("x_dratavo_dorriro_device_mapping_staging",
                    new DeviceMappingRecord
                    {
                        IsActive = true,
                        CorrelationId = $"{deviceId}_{externalIncidentId}",
                        DeviceReference = deviceId,
                        IncidentReference = externalIncidentId,
                        SessionReference = externalSessionId
                    }))
            .ToArray();
        // A token is requested again from the cached source before the second batch rather than
        // reusing the token from the first phase.
        authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(externalServer.Url.Authority, externalServer.ClientId, externalServer.ClientSecret);
        _logger.DebugFormat(
            "Pushing batch of {0} device mappings to incident {1} in server {2}",
            mappingRequests.Length,
            externalIncidentId,
            externalServer.Url);
        await _serviceNowClient.ExecuteBatch(externalServer.Url.Authority, authToken.AccessToken, mappingRequests);
        _logger.InfoFormat("Pushed batch of {0} device mappings to incident {1} in server {2}",
            mappingRequests.Length,
            externalIncidentId,
            externalServer.Url);

        // Mapping failures use the device id as ItemId, so the caller can match them with device
        // results from the first phase.
        var failedMappingResults = GetFailedMappingResults(mappingRequests).ToArray();
        var successMappingResults = mappingRequests.Where(syncResult => syncResult.HttpStatus == HttpStatusCode.Created)
            .Select(request => new SyncResult
            {
                Success = true, ItemId = request.ServiceNowTableRecord.DeviceReference
            })
            .ToArray();

        // Starts as a success; it is downgraded below only if a device or a mapping failed. A
        // failed retired device stays in SyncResults but never changes Success.
        var bulkSyncResult = new BulkSyncResult
        {
            Success = true,
            SyncResults = successMappingResults
                .Concat(failedDeviceResults)
                .Concat(retiredDevicesResults)
                .Concat(failedMappingResults)
                .ToArray()
        };

        if (failedDeviceResults.Length == 0 && failedMappingResults.Length == 0)
        {
            return bulkSyncResult;
        }

        bulkSyncResult.Success = false;
        // A device failure wins over a mapping failure; for example, one failed device plus two
        // failed mappings gives SomeItemFail, while only failed mappings give MappingFail.
        bulkSyncResult.Error = failedDeviceResults.Length == 0 ? SyncFailReason.MappingFail : SyncFailReason.SomeItemFail;
        return bulkSyncResult;
    }

    /// <summary>
    /// Retiring is judged by 200 OK rather than 201 Created; any other status yields a Device error
    /// carrying that status and message.
    /// </summary>
    private static IEnumerable<SyncResult> GetRetiredDevicesSyncResults(IEnumerable<RetireDeviceTableOperation> retiredDevicesRequests)
    {
        return retiredDevicesRequests.Select(d => new SyncResult
        {
            Success = d.HttpStatus == HttpStatusCode.OK,
            ItemId = d.McDeviceId,
            Error = d.HttpStatus != HttpStatusCode.OK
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
    /// Splits the input by IsActive. A null IsActive counts as false, so such a device is retired
    /// rather than created. Active devices use McDeviceId as both DeviceId and CorrelationId, and
    /// device.Path fills DeviceGroup.
    /// </summary>
    private static (CreateTableRecordOperation<DeviceDetailsRecord>[] activeDevicesOperations, RetireDeviceTableOperation[] retiredDevicesOperations) GetOperationRequests(
        IReadOnlyCollection<DeviceModel> devices, string externalSessionId)
    {
        var activeDevicesOperations = devices
            .Where(d => d.IsActive.GetValueOrDefault())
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
        var retiredDevicesOperations = devices
            .Where(d => !d.IsActive.GetValueOrDefault())
            .Select(d => new RetireDeviceTableOperation(d.McDeviceId))
            .ToArray();
        return (activeDevicesOperations, retiredDevicesOperations);
    }

    /// <summary>
    /// Selects device creations that did not return 201 and turns each into a failed Device result
    /// keyed by DeviceId.
    /// </summary>
    private static IEnumerable<SyncResult> GetFailedDeviceSyncResults(IEnumerable<CreateTableRecordOperation<DeviceDetailsRecord>> operationRequests)
    {
        return operationRequests
            .Where(syncResult => syncResult.HttpStatus != HttpStatusCode.Created)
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

    /// <summary>
    /// Selects mapping creations that did not return 201 and turns each into a failed Mapping
    /// result keyed by the device reference.
    /// </summary>
    private static IEnumerable<SyncResult> GetFailedMappingResults(IEnumerable<CreateTableRecordOperation<DeviceMappingRecord>> operationRequests)
    {
        return operationRequests
            .Where(syncResult => syncResult.HttpStatus != HttpStatusCode.Created)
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

    /// <summary>
    /// Writes a single inactive mapping row to the mapping staging table instead of using a batch.
    /// It uses the same DeviceId_IncidentId correlation key as the mappings created in
    /// PushDevicesAndMappings. Nothing is returned, so a failure surfaces only as an exception from
    /// the client.
    /// </summary>
    public async Task PushDeviceDisassociation(ExternalIncidentServer externalServer, string externalIncidentId, AssociatedDevice associatedDevice, string externalSessionId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(externalServer.Url.Authority, externalServer.ClientId, externalServer.ClientSecret);
        _logger.DebugFormat("Pushing device disassociation of device {0} to incident {1} in server {2}", associatedDevice.McDeviceId, externalIncidentId, externalServer.Url);
        await _serviceNowClient.CreateTableRecord(
            externalServer.Url.Authority,
            "x_dratavo_dorriro_device_mapping_staging",
            authToken.AccessToken,
            new DeviceMappingRecord
            {
                IsActive = false,
                CorrelationId = $"{associatedDevice.McDeviceId}_{externalIncidentId}",
                DeviceReference = associatedDevice.McDeviceId,
                IncidentReference = externalIncidentId,
                SessionReference = externalSessionId
            });
    }

    /// <summary>
    /// Creates one active activity record per input in the activity staging import set, sends all
    /// of them in one batch, and reports per-activity results keyed by the activity's ReferenceId
    /// text. Device name and file fields come from the helper switches for the activity type.
    /// </summary>
    public async Task<BulkSyncResult> PushActivityCreation(ExternalIncidentServer externalServer, string externalIncidentId, IReadOnlyCollection<ActivityEntity> activities, bool syncFiles, Dictionary<string, bool> individualSyncOptions, string externalSessionId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        // The helper switches run while the array is built, so an activity whose Details do not
        // match its type throws here, before any token or network call.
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
                        DeviceName = GetDeviceIfExists(activity),
                        FileName = GetFileNameIfExists(activity),
                        FileSize = GetFileSizeIfExists(activity),
                        SessionReference = externalSessionId
                    }))
            .ToArray();
        var authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(externalServer.Url.Authority, externalServer.ClientId, externalServer.ClientSecret);
        _logger.DebugFormat("Pushing batch of {0} activities to incident {1} in server {2}",
            activityRequests.Length,
            externalIncidentId,
            externalServer.Url
        );

        await _serviceNowClient.ExecuteBatch(externalServer.Url.Authority, authToken.AccessToken, activityRequests);
        // Correlation ids of activities whose creation returned 201.
        var successfullyResults = activityRequests.Where(syncResult => syncResult.HttpStatus == HttpStatusCode.Created).Select(ar => ar.ServiceNowTableRecord.CorrelationId).ToArray();
        var failedResults = GetFailedActivityResults(activityRequests).ToArray();
        _logger.InfoFormat("Pushed batch of {0} activities to incident {1} in server {2}. Successful activities: {3}",
            activityRequests.Length,
            externalIncidentId,
            externalServer.Url,
            successfullyResults.Length
        );

        // An empty input also lands here: with no activities nothing succeeds, so the result is
        // NoneOk with an empty list. An empty device push, by contrast, reports success.
        if (successfullyResults.Length == 0)
        {
            return new BulkSyncResult { Success = false, Error = SyncFailReason.NoneOk, SyncResults = failedResults.ToArray() };
        }

        var successResults = activityRequests.Where(syncResult => syncResult.HttpStatus == HttpStatusCode.Created)
            .Select(request => new SyncResult
            {
                Success = true, ItemId = request.ServiceNowTableRecord.CorrelationId
            });
        // Successful entries come first, then failures; for example, 3 created and 1 rejected
        // activity give four results, Success false and SomeItemFail.
        var bulkResult = new BulkSyncResult { Success = true, SyncResults = successResults.Concat(failedResults).ToArray() };
        if (failedResults.Length == 0)
        {
            return bulkResult;
        }

        bulkResult.Success = false;
        bulkResult.Error = SyncFailReason.SomeItemFail;
        return bulkResult;
    }

    /// <summary>
    /// Marks an activity as deleted by writing it again to the same staging import set with Active
    /// "false" and the same correlation id as its creation. Device and file fields are left out.
    /// Failures surface only as exceptions from the client.
    /// </summary>
    public async Task PushActivityDeletion(ExternalIncidentServer externalServer, string externalIncidentId, ActivityEntity activity, string externalSessionId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(externalServer.Url.Authority, externalServer.ClientId, externalServer.ClientSecret);
        _logger.DebugFormat("Pushing activity delete {0} to incident {1} in server {2}",
            activity.ReferenceId,
            externalIncidentId,
            externalServer.Url
        );

        await _serviceNowClient.CreateTableRecord(externalServer.Url.Authority,
            "x_dratavo_dorriro_activity_staging_import_set",
            authToken.AccessToken,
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

    /// <summary>
    /// Uploads each attachment's stream to the activities table under the record's SysId, in chunks
    /// of up to ten, and returns a result per attachment keyed by ReferenceId. One token is fetched
    /// up front and reused for every upload in the call.
    /// </summary>
    public async Task<BulkSyncResult> PushAttachments(ExternalIncidentServer externalServer, IReadOnlyCollection<AttachmentActivityUpload> attachments)
    {
        ArgumentNullException.ThrowIfNull(externalServer);

        var authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(externalServer.Url.Authority, externalServer.ClientId, externalServer.ClientSecret);
        // Use batching for parallelism
        // There is no need to properly parallelize: 
        // using Task.WhenAll might consume to much memory as the streams would be open concurrently
        var tasks = new List<(Guid ReferenceId, AttachmentRecord? ServiceNowTableRecord, string Error)>(attachments.Count);
        
        /*
         * If semaphore is not provided, this would execute like this:
         *  Chunk 1 - run upload concurrently
         *  Chunk 2 - run upload concurrently
         *  Chunk 3 - run upload concurrently
         *  
         * Because we provide a semaphore, each chunk will need to wait for other chunks to execute uploads, ensuring proper treatment
         * 
         *  Chunk 1 - run upload concurrently
         *  Chunk 2 - wait for chunk 1
         *  Chunk 3 - wait for chunk 1
         *  Chunk 1 - finish upload concurrently
         *  Chunk 2 - run upload concurrently
         *  Chunk 3 - wait for chunk 2...
        */
        foreach (var chunk in attachments.Chunk(UploadAttachmentMaxConcurrent))
        {
            // Each chunk waits for all of its uploads before the next chunk starts. For example,
            // 25 attachments run as chunks of 10, 10 and 5, and each upload also needs a slot in
            // the shared semaphore.
            var chunkUploadResults = await Task.WhenAll(chunk.Select(async attachment =>
            {
                try
                {
                    // The slot is taken inside the try block, so the finally block gives it back
                    // whether the upload returns or throws.
                    await _semaphore.WaitAsync();
                    var record = await _serviceNowClient.UploadFileAttachment(externalServer.Url.Authority,
                        "x_dratavo_dorriro_activities",
                        authToken.AccessToken,
                        attachment.SysId,
                        attachment.FileName,
                        attachment.FileStream);
                    // An empty error string marks a completed upload; success is later judged by
                    // the record not being null.
                    return (attachment.ReferenceId, record, ""); 
                }
                catch (Exception ex)
                {
                    _logger.WarnFormat("Failed to upload attachment {0} for activity {1}, exception {2}",
                        attachment.FileName,
                        attachment.ReferenceId,
                        ex
                    );
                    // The exception is captured as a result instead of being rethrown, so one
                    // failed upload does not fault Task.WhenAll and the other uploads in the chunk
                    // keep their results.
                    return (attachment.ReferenceId, null, ex.Message);
                }
                finally
                {
                    _semaphore.Release();
                }
            }));
            tasks.AddRange(chunkUploadResults);
        }
        // An upload that returned a null record counts as failed even though no exception was
        // raised, in which case its error message is empty.
        var successfulUploads = tasks.Where(r => r.ServiceNowTableRecord != null).ToArray();
        var failedUploads = tasks.Where(r => r.ServiceNowTableRecord == null).ToArray();
        // No HTTP status is captured for a failed upload, so every failure is reported as
        // BadGateway with the exception message.
        var uploadResults = tasks.Select(result => new SyncResult
        {
            Success = result.ServiceNowTableRecord != null,
            ItemId = result.ReferenceId.ToString(),
            Error = result.ServiceNowTableRecord == null
                ? new SyncError
                {
                    ErroredType = SyncedItemType.Attachment,
                    StatusCode = HttpStatusCode.BadGateway,
                    ErrorMessage = result.Error
                }
                : null
        }).ToArray();

        _logger.InfoFormat("Pushed batch of {0} attachments in server {1}. Successful attachments {2}, failed attachments {3}",
            attachments.Count,
            externalServer.Url,
            successfulUploads.Length,
            failedUploads.Length
        );

        var bulkResult = new BulkSyncResult { Success = true, SyncResults = uploadResults };
        // Non-existent attachments is considered success by the pull sync logic
        // Because of this, we need to differentiate the activity with no attachments, from the activity that has attachments
        // We do this by reporting it as failure
        if (failedUploads.Length == 0)
        {
            return bulkResult;
        }

        bulkResult.Success = false;
        bulkResult.Error = SyncFailReason.SomeAttachmentsFail;
        return bulkResult;
    }

    /// <summary>
    /// Returns the incident's active activity rows, limited to incident references and at most
    /// 10,000 rows, with only the columns in ActivityFields.
    /// </summary>
    public async Task<IReadOnlyCollection<ActivityQueryRecord>> GetActivitiesAndAttachments(ExternalIncidentServer externalServer, string externalIncidentId)
    {
        ArgumentNullException.ThrowIfNull(externalServer);
        ArgumentException.ThrowIfNullOrWhiteSpace(externalIncidentId);

        var authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(externalServer.Url.Authority, externalServer.ClientId, externalServer.ClientSecret);
        _logger.DebugFormat("Getting activities associated with {0}", externalIncidentId);
        var record = await _serviceNowClient.QueryTable<ActivityQueryRecord>(externalServer.Url.Authority,
            "x_dratavo_dorriro_activity_attachment",
            authToken.AccessToken,
            $"act_reference_sys_id={externalIncidentId}^act_reference_table_name=incident^act_active=true",
            ActivityMaxResults,
            ActivityFields);
        _logger.InfoFormat("Received {0} activities for incident {1} from server {2}", record.Count, externalIncidentId, externalServer.Url);

        return record;
    }

    /// <summary>
    /// Looks up the access request row whose dorriro_session_id equals the given id. Unlike the
    /// other methods, it performs no argument checks.
    /// </summary>
    public async Task<SessionRecord> GetSessionRecord(
        string snHostname,
        string clientId,
        string clientSecret,
        string sessionId)
    {
        // A null token result is reported as invalid credentials for the host.
        var authToken = await _serviceNowClient.GetAuthTokenUsingClientCredentialsCached(snHostname, clientId, clientSecret) ?? throw ExternalIncidentBusinessLogicException.InvalidCredentials(snHostname);
        var sessions = await _serviceNowClient.QueryTable<SessionRecord>(snHostname,
            "x_dratavo_dorriro_workbench_access_request",
            authToken.AccessToken,
            $"dorriro_session_id={sessionId}",
            1);

        // One row is requested; when none comes back, NoSuchObject is thrown with the session id
        // given as both identifier arguments.
        return (sessions.Count != 0)
            ? sessions.First()
            : throw ExternalIncidentBusinessLogicException.NoSuchObject(sessionId, sessionId, "Session");
    }

    /// <summary>
    /// Selects activity creations that did not return 201 and turns each into a failed Activity
    /// result keyed by the correlation id.
    /// </summary>
    private static IEnumerable<SyncResult> GetFailedActivityResults(IEnumerable<CreateTableRecordOperation<ActivityRecord>> operationRequests)
    {
        return operationRequests.Where(syncResult => syncResult.HttpStatus != HttpStatusCode.Created)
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

    /// <summary>
    /// Precondition: Details must match the activity type. Otherwise the as cast yields null and
    /// the null-forgiving access throws NullReferenceException. Types not listed return null.
    /// </summary>
    private string? GetDeviceIfExists(ActivityEntity activity) =>
        activity.ActivityType switch
        {
            "devicescreenshot"
                or "devicevideo"
                or "devicelog" => (activity.Details as DeviceCaptureActivityDetails)!.DeviceName,
            "devicesnapshot" => (activity.Details as DeviceSnapshotActivityDetails)!.DeviceName,
            _ => null
        };

    /// <summary>
    /// Screenshots and videos report the first entry in Files, so an empty Files list makes First
    /// throw InvalidOperationException. Device logs report the zip name instead.
    /// </summary>
    private string? GetFileNameIfExists(ActivityEntity activity) =>
        activity.ActivityType switch
        {
            "attachment"
                or "oireport"
                or "oitable" => (activity.Details as FileActivityDetails)!.FileName,
            "devicescreenshot"
                or "devicevideo" => (activity.Details as DeviceCaptureActivityDetails)!.Files.First().FileName,
            "devicelog" => (activity.Details as DeviceCaptureActivityDetails)!.ZipFileName,
            _ => null
        };

    /// <summary>
    /// Uses the same type mapping as GetFileNameIfExists but returns the size as invariant text,
    /// for example 2048 becomes "2048". Types not listed return null.
    /// </summary>
    private string? GetFileSizeIfExists(ActivityEntity activity) =>
        activity.ActivityType switch
        {
            "attachment"
                or "oireport"
                or "oitable" => (activity.Details as FileActivityDetails)!.FileSize.ToString(CultureInfo.InvariantCulture),
            "devicescreenshot"
                or "devicevideo" => (activity.Details as DeviceCaptureActivityDetails)!.Files.First().FileSize.ToString(CultureInfo.InvariantCulture),
            "devicelog" => (activity.Details as DeviceCaptureActivityDetails)!.ZipFileSize.ToString(CultureInfo.InvariantCulture),
            _ => null
        };
}
