/*
 * Bulk sync outcome with per-item results grouped by SyncedItemTypeWeb; the dictionary holds at
 * most one entry per type.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

#pragma warning disable CA1515
public class CombinedBulkSyncResultWeb
{
    public required bool Success { get; set; }
    
    public SyncFailReasonWeb? Error { get; set; }

    public required Dictionary<SyncedItemTypeWeb, IEnumerable<SyncResultWeb>> SyncResults { get; set; }
}
