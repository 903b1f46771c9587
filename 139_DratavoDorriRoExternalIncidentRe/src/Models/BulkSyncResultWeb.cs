/*
 * Outcome of a bulk sync: a required Success flag, an optional Error, and read-only per-item
 * SyncResults.
 */
using System.Collections.Generic;
using Dratavo.DorriRo.ExternalIncident.Model;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

#pragma warning disable CA1515
public class BulkSyncResultWeb
{
    public required bool Success { get; set; }
    public SyncFailReasonWeb? Error { get; set; }
    public required IReadOnlyCollection<SyncResultWeb> SyncResults { get; set; }
}
