/*
 * Exposes activity retrieval for a workbench as a tool and publishes the shape of what it returns.
 * ExecuteAsync reads the workbench ID, an optional activity ID list and an optional setSynced
 * flag, then calls GetExternalActivities with the caller's identity and wraps the result as
 * success. OutputSchema describes one activity record, and NestedSchemas describe the objects that
 * its details and files properties can hold, linked to them by name.
 */
using System.Security.Claims;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ModelContextProtocol.Models;

namespace Dratavo.DorriRo.ModelContextProtocol.Implementation.Tools.Workbench;

internal class GetActivitiesTool(IPublicWorkbenchService workbenchService) : IMcpTool
{
    public string Name => "get_activities";

    public string Description => "Get activities associated with workbench given workbenchId and activityIds";

    public McpToolType ToolType => McpToolType.Query;

    /// <summary>
    /// Only workbenchId is required here, unlike the delete tool, where the activity list must also
    /// be given.
    /// </summary>
    public McpSchema InputSchema => new()
    {
        Properties = { ["workbenchId"] = new() { Type = "guid", Description = "ID of the workbench" }, ["activityIds"] = new() { Type = "array<guid>", Description = "Optional list of activity IDs. Defaults to all activities if null." }, },
        Required = ["workbenchId"],
    };

    /// <summary>
    /// Nested schemas are linked only through their Name strings. The details description in
    /// OutputSchema and the files type array&lt;FileActivityDetails&gt; both refer to these names,
    /// so renaming one here means updating those strings as well. The list is rebuilt on every
    /// access.
    /// </summary>
    public IEnumerable<McpSchema>? NestedSchemas =>
    [
        new McpSchema
        {
            // Holds names copied at capture time, so they can differ from the device's current
            // values. The files entries follow the FileActivityDetails schema declared further
            // down in this list.
            Name = "DeviceCaptureActivityDetails",
            Properties = { ["deviceId"] = new() { Type = "string", Description = "DorriRo device ID" }, ["deviceName"] = new() { Type = "string", Description = "Original device name at the moment of capture" }, ["mcConnectionName"] = new() { Type = "string", Description = "MC Connection name at the moment of capture" }, ["isDefaultConnection"] = new() { Type = "bool", Description = "Indicates if the MC connection is the default one" }, ["captureType"] = new() { Type = "string", Description = "Type of information being captured" }, ["files"] = new() { Type = "array<FileActivityDetails>", Description = "List of captured files for the activity" }, ["zipFileName"] = new() { Type = "string", Description = "Name of the zipped file if files were compressed" }, ["zipFileSize"] = new() { Type = "long", Description = "Size of the zipped file in bytes" } }
        },

        new McpSchema
        {
            Name = "DeviceSnapshotActivityDetails",
            Properties =
            {
                ["deviceId"] = new() { Type = "string", Description = "DorriRo device ID" },
                ["mcDeviceId"] = new() { Type = "string", Description = "MC device ID" },
                ["snapshotDate"] = new() { Type = "datetime", Description = "Timestamp when the snapshot was taken" },
                ["deviceName"] = new() { Type = "string", Description = "Original device name at the moment of snapshot" },
                ["mcConnectionId"] = new() { Type = "int", Description = "MC Connection ID" },
                ["mcConnectionName"] = new() { Type = "string", Description = "MC Connection name" },
                ["isDefaultConnection"] = new() { Type = "bool", Description = "Indicates if the MC connection is default" },
                ["captureType"] = new() { Type = "string", Description = "Type of capture performed" },
                ["family"] = new() { Type = "string", Description = "Device family" },
                ["isSaved"] = new() { Type = "string", Description = "Indicates if the snapshot is saved" },
                ["data"] = new() { Type = "object", Description = "Snapshot data as JSON object" }
            }
        },
        new McpSchema
        {
            Name = "FileActivityDetails",
            Properties =
            {
                ["fileId"] = new() { Type = "string", Description = "Server-side file ID of the attachment" },
                ["fileName"] = new() { Type = "string", Description = "Original file name of the attachment" },
                ["fileSize"] = new() { Type = "long", Description = "File size in bytes" },
                ["displayName"] = new() { Type = "string", Description = "Associated device's display name or device ID" },
                ["thumbnail"] = new() { Type = "string", Description = "Base64 encoded thumbnail of the file" }
            }
        },
        new McpSchema
        {
            Name = "NoteActivityDetails",
            Properties = { ["isPrivate"] = new() { Type = "bool", Description = "Indicates if the note is private" }, ["isResolution"] = new() { Type = "bool", Description = "Indicates if this note is a resolution note" } }
        },
    ];

    /// <summary>
    /// Describes a single activity record. The details property is typed only as object, and its
    /// concrete shape is named only in its description text, so keep that text in step with the
    /// nested schema names.
    /// </summary>
    public McpSchema? OutputSchema => new()
    {
        Properties = { ["activityId"] = new() { Type = "int", Description = "The activity ID" }, ["parentActivityId"] = new() { Type = "int", Description = "Parent activity ID" }, ["referenceId"] = new() { Type = "guid", Description = "Unique activity reference ID" }, ["activityTypeId"] = new() { Type = "int", Description = "Activity type ID" }, ["activityType"] = new() { Type = "string", Description = "Activity type" }, ["description"] = new() { Type = "string", Description = "Textual description or note" }, ["details"] = new() { Type = "object", Description = "Activity details (one of DeviceCaptureActivityDetails, DeviceSnapshotActivityDetails, FileActivityDetails, NoteActivityDetails)" }, ["externalUserId"] = new() { Type = "string", Description = "External user ID if exists" }, ["creationDate"] = new() { Type = "datetime", Description = "Creation date of the activity" }, ["creationUserPublicId"] = new() { Type = "guid", Description = "User who created the activity (public ID)" }, ["createdBy"] = new() { Type = "string", Description = "User who created the activity" }, ["updateDate"] = new() { Type = "datetime", Description = "Update date of the activity" }, ["updatedBy"] = new() { Type = "string", Description = "User who updated the activity" }, ["syncStatus"] = new() { Type = "int", Description = "Sync status of the activity" }, },
    };

    public async Task<McpToolResult> ExecuteAsync(McpToolContext ctx, ClaimsIdentity identity)
    {
        // Read with Get, in line with its required status in InputSchema. The two optional inputs
        // below go through TryGet variants instead.
        var workbenchId = ctx.Get<Guid>("workbenchId");
        // setSynced is not advertised in InputSchema. TryGetBool returns a nullable value, so an
        // absent flag can be told apart from false.
        var setSynced = ctx.TryGetBool("setSynced");
        // The bool returned by TryGet is discarded. Only the out value matters, and it goes to the
        // service unchanged whether it was filled or left at its default.
        ctx.TryGet<IReadOnlyCollection<Guid>>("activityIds", out var activityIds);// No presence means retrieve all activities.

        // An absent setSynced becomes true, so a plain get call also takes the synced path. For
        // example, setSynced=false is sent as false, and an omitted flag is sent as true.
        var result = setSynced.HasValue
            ? await workbenchService.GetExternalActivities(identity, workbenchId, activityIds, setSynced.Value)
            : await workbenchService.GetExternalActivities(identity, workbenchId, activityIds, true);
        // No failure result is built here; whatever the service returns is wrapped as success.
        return McpToolResult.SuccessResult(result);
    }
}
