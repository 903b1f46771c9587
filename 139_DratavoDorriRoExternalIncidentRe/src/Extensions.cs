/*
 * Converts service-layer results, statuses and entities into the web contract types in Models,
 * maps one inbound web request to its service model, and builds redirect links for the workbench
 * controllers. The object mappers call the single-value mappers, for example BulkSyncResult to
 * each SyncResult to its SyncError and the error's item type. The switch mappers list every
 * supported member explicitly, so any value without a matching arm throws
 * ArgumentOutOfRangeException. Both GetRedirectString overloads share MapResultToString, which
 * builds the link from the scheme and host of the current request. Null single inputs are
 * rejected, while the collection mappers turn null into an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ExternalIncident.RestApi.Controllers;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket.Model;
using ExternalSyncStatus = Dratavo.DorriRo.ExternalIncident.Model.ExternalSyncStatus;
using SyncedItemType = Dratavo.DorriRo.ExternalIncident.Model.SyncedItemType;

namespace Dratavo.DorriRo.ExternalIncident.RestApi;
#pragma warning disable CS1591 // Missing XML comment
internal static class Extensions
{
    /// <summary>
    /// Flags and ItemId are copied as they are; Error stays null when the service result has none,
    /// otherwise it goes through the SyncError mapper.
    /// </summary>
    public static Models.SyncResultWeb ToContract(this SyncResult syncResult)
    {
        ArgumentNullException.ThrowIfNull(syncResult);

        return new Models.SyncResultWeb
        {
            Success = syncResult.Success,
            Error = syncResult.Error?.ToContract(),
            ItemId = syncResult.ItemId
        };
    }

    public static Models.BulkSyncResultWeb ToContract(this BulkSyncResult bulkSyncResult)
    {
        ArgumentNullException.ThrowIfNull(bulkSyncResult);

        // SyncResults is turned into an array right away, each item through the single-result
        // ToContract, so a null entry raises ArgumentNullException there and the whole bulk
        // conversion fails; a null SyncResults sequence makes Select throw as well.
        return new Models.BulkSyncResultWeb
        {
            Success = bulkSyncResult.Success,
            Error = bulkSyncResult.Error?.ToContract(),
            SyncResults = bulkSyncResult.SyncResults.Select(s => s.ToContract()).ToArray()
        };
    }

    public static Models.SyncFailReasonWeb ToContract(this SyncFailReason syncFailReason)
    {
        ArgumentNullException.ThrowIfNull(syncFailReason);

        // Each of the six listed reasons maps to the web member of the same name; any other value
        // reaches the discard arm and throws ArgumentOutOfRangeException carrying that value.
        return syncFailReason switch
        {
            SyncFailReason.Activity => Models.SyncFailReasonWeb.Activity,
            SyncFailReason.Attachment => Models.SyncFailReasonWeb.Attachment,
            SyncFailReason.DeviceMapping => Models.SyncFailReasonWeb.DeviceMapping,
            SyncFailReason.DevicePush => Models.SyncFailReasonWeb.DevicePush,
            SyncFailReason.WatermarkOutdated => Models.SyncFailReasonWeb.WatermarkOutdated,
            SyncFailReason.DeviceSyncPermissionMissing => Models.SyncFailReasonWeb.DeviceSyncPermissionMissing,
            _ => throw new ArgumentOutOfRangeException(nameof(syncFailReason), syncFailReason, null)
        };
    }

    public static Models.SyncErrorWeb ToContract(this SyncError syncError)
    {
        ArgumentNullException.ThrowIfNull(syncError);

        // StatusCode and ErrorMessage pass through unchanged; only ErroredType is translated, and
        // that translation throws for a value its mapper has no arm for.
        return new Models.SyncErrorWeb
        {
            ErroredType = syncError.ErroredType.ToContract(),
            StatusCode = syncError.StatusCode,
            ErrorMessage = syncError.ErrorMessage
        };
    }

    public static Models.SyncStatusResultWeb ToContract(this SyncStatusResult syncStatusResult)
    {
        ArgumentNullException.ThrowIfNull(syncStatusResult);

        // The status goes through the five-arm ExternalSyncStatus mapper, so an unmapped status
        // fails the whole result rather than being sent raw.
        return new Models.SyncStatusResultWeb
        {
            ItemId = syncStatusResult.ItemId,
            Status = syncStatusResult.Status.ToContract()
        };
    }

    public static Models.SyncedItemTypeWeb ToContract(this SyncedItemType syncType)
    {
        ArgumentNullException.ThrowIfNull(syncType);

        // Four item types map one to one by name; any other value throws
        // ArgumentOutOfRangeException.
        return syncType switch
        {
            SyncedItemType.Device => Models.SyncedItemTypeWeb.Device,
            SyncedItemType.DeviceMapping => Models.SyncedItemTypeWeb.DeviceMapping,
            SyncedItemType.Activity => Models.SyncedItemTypeWeb.Activity,
            SyncedItemType.Attachment => Models.SyncedItemTypeWeb.Attachment,
            _ => throw new ArgumentOutOfRangeException(nameof(syncType), syncType, null)
        };
    }

    public static Models.ExternalSyncStatusWeb ToContract(this ExternalSyncStatus syncStatus)
    {
        ArgumentNullException.ThrowIfNull(syncStatus);

        // Five statuses map one to one by name; any other value throws.
        return syncStatus switch
        {
            ExternalSyncStatus.Error => Models.ExternalSyncStatusWeb.Error,
            ExternalSyncStatus.RemoteExistsAndUpToDate => Models.ExternalSyncStatusWeb.RemoteExistsAndUpToDate,
            ExternalSyncStatus.RemoteExistsButOutOfDate => Models.ExternalSyncStatusWeb.RemoteExistsButOutOfDate,
            ExternalSyncStatus.RemoteIsMissing => Models.ExternalSyncStatusWeb.RemoteIsMissing,
            ExternalSyncStatus.NotSynced => Models.ExternalSyncStatusWeb.NotSynced,
            _ => throw new ArgumentOutOfRangeException(nameof(syncStatus), syncStatus, null)
        };
    }

    public static Models.WorkbenchSessionCreationResultWeb ToContract(this WorkbenchSessionCreationResult workbenchSessionCreationResult)
    {
        ArgumentNullException.ThrowIfNull(workbenchSessionCreationResult);

        // WorkbenchActionParameter is copied untouched; its meaning depends on the action type,
        // and MapResultToString puts it in the link path for every type except None.
        return new Models.WorkbenchSessionCreationResultWeb
        {
            SessionReferenceId = workbenchSessionCreationResult.SessionReferenceId,
            WorkbenchActionType = workbenchSessionCreationResult.WorkbenchActionType.ToContract(),
            WorkbenchActionParameter = workbenchSessionCreationResult.WorkbenchActionParameter
        };
    }

    public static Models.WorkbenchActionTypeWeb ToContract(this WorkbenchActionType actionType)
    {
        ArgumentNullException.ThrowIfNull(actionType);
        // Four action types map one to one; the same four are the only ones MapResultToString can
        // build a path for.
        return actionType switch
        {
            WorkbenchActionType.None => Models.WorkbenchActionTypeWeb.None,
            WorkbenchActionType.DeviceTextChat => Models.WorkbenchActionTypeWeb.DeviceTextChat,
            WorkbenchActionType.DeviceRemoteControl => Models.WorkbenchActionTypeWeb.DeviceRemoteControl,
            WorkbenchActionType.PreviewActivity => Models.WorkbenchActionTypeWeb.PreviewActivity,
            _ => throw new ArgumentOutOfRangeException(nameof(actionType), actionType, null)
        };
    }

    /// <summary>
    /// Maps in the inbound direction: the four fields are copied into the service request with no
    /// checks beyond the null check on the web object.
    /// </summary>
    public static ExternalActivityUpsertRequest ToServiceModel(this Models.ExternalActivityUpsertRequestWeb web)
    {
        ArgumentNullException.ThrowIfNull(web);
        return new ExternalActivityUpsertRequest
        {
            Type = web.Type,
            Description = web.Description,
            DeviceId = web.DeviceId,
            ActivityReferenceId = web.ActivityReferenceId,
        };
    }


    /// <summary>
    /// Both overloads read the request from the controller's Context and hand it to
    /// MapResultToString, so public and regular workbench endpoints produce links of the same
    /// shape.
    /// </summary>
    public static string GetRedirectString(this PublicWorkbenchController controller,WorkbenchSessionCreationResult workbenchCreationResult)
    {
        return MapResultToString(controller.Context.Request, workbenchCreationResult);
    }

    public static string GetRedirectString(this WorkbenchController controller,WorkbenchSessionCreationResult workbenchCreationResult)
    {
        return MapResultToString(controller.Context.Request,workbenchCreationResult);
    }

    /// <summary>
    /// Builds an absolute link on the scheme and host the caller used, picks the path by action
    /// type and adds the session reference and watermark as query parameters. For example,
    /// DeviceTextChat with parameter P gives path /sotixsight/session/chat/P and the query
    /// startType=text, wbreferenceId, watermark in that order.
    /// </summary>
    private static string MapResultToString(Microsoft.AspNetCore.Http.HttpRequest request,WorkbenchSessionCreationResult workbenchCreationResult)
    {
        // With no port in the Host header, -1 is passed, so the link uses the default port of the
        // request scheme.
        UriBuilder uriBuilder = new UriBuilder(request.Scheme, request.Host.Host, request.Host.Port ?? -1);

        var qb = new Microsoft.AspNetCore.Http.Extensions.QueryBuilder();

        // None leads to the bare session path and ignores WorkbenchActionParameter; the other
        // three types put the parameter in as the last path segment, and a type with no arm throws
        // before any query is built.
        uriBuilder.Path =
            workbenchCreationResult.WorkbenchActionType switch
            {
                WorkbenchActionType.None =>
                    "/sotixsight/session",

                WorkbenchActionType.PreviewActivity =>
                    $"/sotixsight/view/{workbenchCreationResult.WorkbenchActionParameter}",


                WorkbenchActionType.DeviceRemoteControl =>
                    $"/sotixsight/rc/extrc/{workbenchCreationResult.WorkbenchActionParameter}",

                WorkbenchActionType.DeviceTextChat =>
                    $"/sotixsight/session/chat/{workbenchCreationResult.WorkbenchActionParameter}",
                _ => throw new ArgumentOutOfRangeException(nameof(workbenchCreationResult.WorkbenchActionType),
                    workbenchCreationResult.WorkbenchActionType, null)
            };

        // Only text chat gets the extra startType=text pair; because it is added first, it comes
        // before the reference and the watermark in the query.
        if (workbenchCreationResult.WorkbenchActionType == WorkbenchActionType.DeviceTextChat)
        {
            qb.Add("startType", "text");
        }

        // These two pairs are added for every action type; both values are rendered with ToString
        // and URL-encoded by QueryBuilder.
        qb.Add("wbreferenceId", workbenchCreationResult.SessionReferenceId.ToString());
        qb.Add("watermark", workbenchCreationResult.Watermark.ToString());

        uriBuilder.Query = qb.ToString();

        return uriBuilder.ToString();
    }
    
 

    /// <summary>
    /// All eleven fields are copied one to one, SyncStatus included without translation, unlike the
    /// device mapper, which casts its status to int.
    /// </summary>
    public static Models.ExternalActivityWeb ToContract(this ActivityEntity activity)
    {
        ArgumentNullException.ThrowIfNull(activity);

        return new Models.ExternalActivityWeb
        {
            ReferenceId = activity.ReferenceId,
            ActivityType = activity.ActivityType,
            Description = activity.Description,
            Details = activity.Details,
            ExternalUserId = activity.ExternalUserId,
            CreationDate = activity.CreationDate,
            CreationUserPublicId = activity.CreationUserPublicId,
            CreatedBy = activity.CreatedBy,
            UpdateDate = activity.UpdateDate,
            UpdatedBy = activity.UpdatedBy,
            SyncStatus = activity.SyncStatus
        };
    }

    public static Models.ExternalActivityWeb[] ToContract(this IEnumerable<ActivityEntity>? activities)
    {
        // A null sequence gives an empty array instead of null, so the response always holds a
        // list; a null element still throws in the single-activity mapper.
        return activities?.Select(ToContract).ToArray() ?? Array.Empty<Models.ExternalActivityWeb>();
    }

    public static Models.ExternalDeviceModelWeb ToContract(this ExternalDeviceModel device)
    {
        ArgumentNullException.ThrowIfNull(device);
        // The sync status is the only value taken from the wrapper itself; every other field is
        // read from the wrapped DeviceModel, and the web DeviceId is filled from McDeviceId.
        DeviceModel deviceModel = device.Device;

        return new Models.ExternalDeviceModelWeb
        {
            DeviceName = deviceModel.DeviceName,
            DeviceId = deviceModel.McDeviceId,
            DeviceDetailsUrl = deviceModel.DeviceDetailsUrl,
            Kind = deviceModel.Kind,
            Family = deviceModel.Family,
            OSVersion = deviceModel.OSVersion,
            HostName = deviceModel.HostName,
            IsAgentOnline = deviceModel.IsAgentOnline,
            SupportsRC = deviceModel.SupportsRC,
            IsRemoteViewOnly = deviceModel.IsRemoteViewOnly,
            MacAddress = deviceModel.MacAddress,
            Manufacturer = deviceModel.Manufacturer,
            Model = deviceModel.Model,
            PhoneNumber = deviceModel.PhoneNumber,
            HardwareSerialNumber = deviceModel.HardwareSerialNumber,
            UserName = deviceModel.UserName,
            UserDomain = deviceModel.UserDomain,
            UserIdentifier = deviceModel.UserIdentifier,
            UserPhoneNumber = deviceModel.UserPhoneNumber,
            Imei = deviceModel.Imei,
            McConnectionId = deviceModel.McConnectionId,
            LastCheckInTime = deviceModel.LastCheckInTime,
            McVersion = deviceModel.McVersion,
            EnrollmentTime = deviceModel.EnrollmentTime,
            Mode = deviceModel.Mode,
            Path = deviceModel.Path,
            DeploymentServerName = deviceModel.DeploymentServerName,
            AgentVersion = deviceModel.AgentVersion,
            IsAgentless = deviceModel.IsAgentless,
            LastAgentConnectTime = deviceModel.LastAgentConnectTime,
            LastAgentDisconnectTime = deviceModel.LastAgentDisconnectTime,
            NetworkConnectionType = deviceModel.NetworkConnectionType,
            NetworkRssi = deviceModel.NetworkRssi,
            NetworkSsid = deviceModel.NetworkSsid,
            ComplianceStatus = deviceModel.ComplianceStatus,
            IsAgentCompatible = deviceModel.IsAgentCompatible,
            WifiMacAddress = deviceModel.WifiMacAddress,
            TotalMemory = deviceModel.TotalMemory,
            TotalStorage = deviceModel.TotalStorage,
            CellularCarrier = deviceModel.CellularCarrier,
            NetworkBssid = deviceModel.NetworkBssid,
            PlatformId = deviceModel.PlatformId,
            IsActive = deviceModel.IsActive,
            HasDorriroAgent = deviceModel.HasDorriroAgent,
            SyncStatus = (int)device.SyncStatus

        };
    }

    /// <summary>
    /// Same null handling as the activity list: null input gives an empty array, and null elements
    /// throw in the single-device mapper.
    /// </summary>
    public static Models.ExternalDeviceModelWeb[] ToContract(this IEnumerable<ExternalDeviceModel>? devices)
    {
        return devices?.Select(ToContract).ToArray() ?? Array.Empty<Models.ExternalDeviceModelWeb>();
    }
}
#pragma warning restore CS1591 // Missing XML comment
