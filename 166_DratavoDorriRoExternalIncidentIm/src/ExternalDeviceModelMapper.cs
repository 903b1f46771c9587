/*
 * Wraps each device model with the sync status of its associated device, matched by McDeviceId
 * without regard to case.
 */
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ExternalIncident.Implementation;

internal static class ExternalDeviceModelMapper
{
    public static IReadOnlyList<ExternalDeviceModel> Map(IEnumerable<DeviceModel> deviceModels, IEnumerable<AssociatedDevice> associatedDevices)
    {
        // Entries with a blank ID are dropped. When IDs repeat in any casing, the first entry's
        // status wins instead of throwing a duplicate-key error.
        var syncStatusByMcId = associatedDevices
            .Where(a => !string.IsNullOrWhiteSpace(a.McDeviceId))
            .GroupBy(a => a.McDeviceId!, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().SyncStatus, StringComparer.OrdinalIgnoreCase);

        // A device with no match, including one with a null ID, defaults to UpToDate.
        return [.. deviceModels.Select(d => new ExternalDeviceModel
        {
            Device = d,
            SyncStatus = syncStatusByMcId.TryGetValue(d.McDeviceId ?? string.Empty, out var status)
            ? status
            : SyncStatus.UpToDate
        })];
    }
}
