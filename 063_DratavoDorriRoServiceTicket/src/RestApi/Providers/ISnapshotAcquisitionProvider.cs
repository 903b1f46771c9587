/*
 * Declares asynchronous retrieval of a device snapshot for a DeviceModel, given a string-keyed
 * token dictionary and an optional assume-role token id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Snapshot;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

public interface ISnapshotAcquisitionProvider
{
    Task<SnapshotModel> GetDeviceSnapshotFromMobiControlAsync(DeviceModel deviceModel, Dictionary<string, string> mcTokens, string? assumeRoleTokenId = null);
}
