/*
 * Exposes a tool that creates or updates activities on one workbench from a list of upsert
 * requests. The schemas describe the request item type, the detail types an activity can carry and
 * the activity record reported back. They are declarations only, and ExecuteAsync does not consult
 * them. ExecuteAsync reads the workbench ID and the activity list and forwards both, with the
 * caller's identity, to the workbench service. It returns the service's result as a success, and
 * an optional setSynced flag read from the context chooses which service overload runs.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ModelContextProtocol.Models;

namespace Dratavo.DorriRo.ModelContextProtocol.Implementation.Tools.Workbench;

internal class UpsertActivitiesTools(IPublicWorkbenchService workbenchService) : IMcpTool
{
    private readonly IPublicWorkbenchService _workbenchService = workbenchService;

    public string Name => "upsert_activities";
    public string Description => "Create or update activities given  workbenchId and externalActivityUpsertRequests";
    /// <summary>
    /// ToolType is Query, as for the other tools that change workbench data, so anything that
    /// filters or gates tools by type will not treat it as a reader.
    /// </summary>
    public McpToolType ToolType => McpToolType.Query;

    /// <summary>
    /// The activities property names its element type as
    /// array&lt;ExternalActivityUpsertRequest&gt;, which refers by name to the first entry in
    /// NestedSchemas. The two strings must stay equal for the reference to match.
    /// </summary>
    public McpSchema InputSchema => new()
    {
        Properties =
        {
            ["workbenchId"] = new McpSchemaProperty { Type = "guid", Description = "ID of the workbench" },
            ["activities"] = new McpSchemaProperty { Type = "array<ExternalActivityUpsertRequest>", Description = "List of activities to be create or updated" },
           
        },
        Required = ["workbenchId", "activities"]
    };

    /// <summary>
    /// Five named types are declared here. Only ExternalActivityUpsertRequest is used by the input.
    /// The four detail types are named in the description of OutputSchema's details property, and
    /// FileActivityDetails is also the element type of DeviceCaptureActivityDetails.files.
    /// </summary>
    public IEnumerable<McpSchema> NestedSchemas =>
    [
        new()
        {
            // Only type is required for an upsert item; activityReferenceId, description and
            // deviceId may be left out.
            Name = "ExternalActivityUpsertRequest",
            Properties =
            {
                ["activityReferenceId"] = new McpSchemaProperty { Type = "guid", Description = "Optional reference ID for the activity" },
                ["type"] = new McpSchemaProperty { Type = "string", Description = "Type of the activity" },
                ["description"] = new McpSchemaProperty { Type = "string", Description = "Optional description for the activity" },
                ["deviceId"] = new McpSchemaProperty { Type = "string", Description = "Optional device ID associated with the activity" }
            },
            Required = ["type"]
        },
        new()
        {
            Name = "DeviceCaptureActivityDetails",
            Properties =
            {
                ["deviceId"] = new McpSchemaProperty { Type = "string", Description = "DorriRo device ID" },
                ["deviceName"] = new McpSchemaProperty { Type = "string", Description = "Original device name at the moment of capture" },
                ["mcConnectionName"] = new McpSchemaProperty { Type = "string", Description = "MC Connection name at the moment of capture" },
                ["isDefaultConnection"] = new McpSchemaProperty { Type = "bool", Description = "Indicates if the MC connection is the default one" },
                ["captureType"] = new McpSchemaProperty { Type = "string", Description = "Type of information being captured" },
                ["files"] = new McpSchemaProperty { Type = "array<FileActivityDetails>", Description = "List of captured files for the activity" },
                ["zipFileName"] = new McpSchemaProperty { Type = "string", Description = "Name of the zipped file if files were compressed" },
                ["zipFileSize"] = new McpSchemaProperty { Type = "long", Description = "Size of the zipped file in bytes" }
            }
        },
        new()
        {
            Name = "DeviceSnapshotActivityDetails",
            Properties =
            {
                ["deviceId"] = new McpSchemaProperty { Type = "string", Description = "DorriRo device ID" },
                ["mcDeviceId"] = new McpSchemaProperty { Type = "string", Description = "MC device ID" },
                ["snapshotDate"] = new McpSchemaProperty { Type = "datetime", Description = "Timestamp when the snapshot was taken" },
                ["deviceName"] = new McpSchemaProperty { Type = "string", Description = "Original device name at the moment of snapshot" },
                ["mcConnectionId"] = new McpSchemaProperty { Type = "int", Description = "MC Connection ID" },
                ["mcConnectionName"] = new McpSchemaProperty { Type = "string", Description = "MC Connection name" },
                ["isDefaultConnection"] = new McpSchemaProperty { Type = "bool", Description = "Indicates if the MC connection is default" },
                ["captureType"] = new McpSchemaProperty { Type = "string", Description = "Type of capture performed" },
                ["family"] = new McpSchemaProperty { Type = "string", Description = "Device family" },
                ["isSaved"] = new McpSchemaProperty { Type = "string", Description = "Indicates if the snapshot is saved" },
                ["data"] = new McpSchemaProperty { Type = "object", Description = "Snapshot data as JSON object" },
            },
        },
        new()
        {
            Name = "FileActivityDetails",
            Properties =
            {
                ["fileId"] = new McpSchemaProperty { Type = "string", Description = "Server-side file ID of the attachment" },
                ["fileName"] = new McpSchemaProperty { Type = "string", Description = "Original file name of the attachment" },
                ["fileSize"] = new McpSchemaProperty { Type = "long", Description = "File size in bytes" },
                ["displayName"] = new McpSchemaProperty { Type = "string", Description = "Associated device's display name or device ID" },
                ["thumbnail"] = new McpSchemaProperty { Type = "string", Description = "Base64 encoded thumbnail of the file" }
            }
        },
         new()
        {
            Name = "NoteActivityDetails",
            Properties =
            {
                ["isPrivate"] = new McpSchemaProperty { Type = "bool", Description = "Indicates if the note is private" },
                ["isResolution"] = new McpSchemaProperty { Type = "bool", Description = "Indicates if this note is a resolution note" }
            }
        },
    ];
    
    /// <summary>
    /// Describes a single activity record with integer IDs, a reference GUID, audit fields and a
    /// sync status. Its details property is a plain object whose shape is one of the four detail
    /// types named in its description.
    /// </summary>
    public McpSchema OutputSchema => new()
    {
        Properties =
        {
            ["activityId"] = new McpSchemaProperty { Type = "int", Description = "The activity ID" },
            ["parentActivityId"] = new McpSchemaProperty { Type = "int", Description = "Parent activity ID" },
            ["referenceId"] = new McpSchemaProperty { Type = "guid", Description = "Unique activity reference ID" },
            ["activityTypeId"] = new McpSchemaProperty { Type = "int", Description = "Activity type ID" },
            ["activityType"] = new McpSchemaProperty { Type = "string", Description = "Activity type" },
            ["description"] = new McpSchemaProperty { Type = "string", Description = "Textual description or note" },
            ["details"] = new McpSchemaProperty
            {
                Type = "object",
                Description = "Activity details (one of DeviceCaptureActivityDetails, DeviceSnapshotActivityDetails, FileActivityDetails, NoteActivityDetails)"
            },
            ["externalUserId"] = new McpSchemaProperty { Type = "string", Description = "External user ID if exists" },
            ["creationDate"] = new McpSchemaProperty { Type = "datetime", Description = "Creation date of the activity" },
            ["creationUserPublicId"] = new McpSchemaProperty { Type = "guid", Description = "User who created the activity (public ID)" },
            ["createdBy"] = new McpSchemaProperty { Type = "string", Description = "User who created the activity" },
            ["updateDate"] = new McpSchemaProperty { Type = "datetime", Description = "Update date of the activity" },
            ["updatedBy"] = new McpSchemaProperty { Type = "string", Description = "User who updated the activity" },
            ["syncStatus"] = new McpSchemaProperty { Type = "int", Description = "Sync status of the activity" }
        }
    };


    /// <summary>
    /// Both service calls share one result path: each wraps the service's return value unchanged,
    /// so the caller gets the same shape whichever overload ran.
    /// </summary>
    public async Task<McpToolResult> ExecuteAsync(McpToolContext ctx, ClaimsIdentity identity)
    {
        
        // workbenchId is required, so it is read with Get rather than TryGet.
        var workbenchId = ctx.Get<Guid>("workbenchId");
        // setSynced is not declared in InputSchema, yet a value for it in the context is still
        // read and, when present, forwarded.
        var setSynced = ctx.TryGetBool("setSynced");
        // activities is read with Get as a required argument, typed as a read-only list of
        // ExternalActivityUpsertRequest. The list is passed on as it is, with no check here for
        // empty or duplicate items.
        var activities = ctx.Get<IReadOnlyList<ExternalActivityUpsertRequest>>("activities");
        
        
        // An explicit setSynced, true or false, goes to the four-argument overload. When it is
        // absent, the three-argument overload runs and the service decides the sync flag.
        if (setSynced.HasValue)
        {
            var result = await _workbenchService.CreateUpdateExternalActivities(identity, workbenchId, activities, setSynced.Value);
            return McpToolResult.SuccessResult(result);
        }

        // Reached only when setSynced is null, after the early return above.
        var defaultSyncResult = await _workbenchService.CreateUpdateExternalActivities(identity, workbenchId, activities);
        return McpToolResult.SuccessResult(defaultSyncResult);
    }
}
