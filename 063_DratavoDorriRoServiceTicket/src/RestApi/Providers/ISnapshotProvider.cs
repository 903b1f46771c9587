/*
 * Declares snapshot access through a settable DisplayOptions property, synchronous reading of a
 * stored snapshot by Guid, and asynchronous creation from a device model, token dictionary and
 * optional assume-role token id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Snapshot;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

public interface ISnapshotProvider
{
    SnapshotDisplayOptions DisplayOptions { get; set; }

    SnapshotModel GetDeviceSnapshot(Guid snapshotId);
    Task<SnapshotModel> CreateDeviceSnapshot(DeviceModel deviceModel, Dictionary<string, string> mcTokens, string? assumeRoleTokenId = null);
}
