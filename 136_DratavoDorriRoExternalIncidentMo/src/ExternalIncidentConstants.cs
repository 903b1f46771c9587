/*
 * Holds sentinel values and builds a placeholder session from them, using -1 for both the
 * watermark and the user access level.
 */
using System;

namespace Dratavo.DorriRo.ExternalIncident.Model;

public static class ExternalIncidentConstants
{
    public const string CustomPlaceholder = "__CUSTOM__";
    public const int WatermarkPlaceholder = -1;
    public const string DevicesSyncOptionName = "devices";

    /// <summary>
    /// Each read builds a fresh instance, so RequestTime is the UTC time of that read and changes
    /// to one copy never reach another.
    /// </summary>
    public static ExternalSessionDetails ExternalSessionDetailsPlaceholder =>
        new()
        {
            Action = WorkbenchActionType.None,
            ActionParameter = null,
            AssociatedDevices = [],
            UserAccessLevel = -1,
            ExternalWatermark = WatermarkPlaceholder,
            ExternalSessionId = CustomPlaceholder,
            ExternalTicketId = null,
            ExternalUserId = CustomPlaceholder,
            ExternalTicketName = null,
            RequestTime = DateTime.UtcNow
        };
}
