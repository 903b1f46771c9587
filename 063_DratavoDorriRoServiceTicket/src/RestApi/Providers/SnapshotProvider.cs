using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Snapshot;
using Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface;

namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers;

/// <summary>
/// Takes a device's snapshot from the device server and shapes it for display; reads stored snapshots with their sections.
/// </summary>
public class SnapshotProvider : ISnapshotProvider
{
    private readonly ISnapshotAcquisitionProvider _acquisition;
    private readonly ISnapshotTransformationProvider _transformation;
    private readonly ISnapshotDataProvider _snapshots;
    private readonly ISnapshotSectionDataProvider _sections;

    public SnapshotProvider(ISnapshotAcquisitionProvider acquisition, ISnapshotTransformationProvider transformation,
        ISnapshotDataProvider snapshots, ISnapshotSectionDataProvider sections)
    {
        _acquisition = acquisition;
        _transformation = transformation;
        _snapshots = snapshots;
        _sections = sections;
    }

    public SnapshotDisplayOptions DisplayOptions { get; set; } = new();

    public SnapshotModel GetDeviceSnapshot(Guid snapshotId)
    {
        var snapshot = _snapshots.GetBySnapshotPublicId(snapshotId)?.FirstOrDefault() ?? throw new NotFoundException();
        return new SnapshotModel
        {
            SnapshotId = snapshot.SnapshotPublicId,
            DeviceId = snapshot.DeviceId,
            McDeviceId = snapshot.McDeviceId,
            McConnectionId = snapshot.McConnectionId ?? 0,
            Family = snapshot.Family,
            SnapshotDate = snapshot.SnapshotDate,
            Sections = _sections.GetData(snapshot.SnapshotId ?? 0)
                .ToDictionary(section => section.DataKey, section => JsonConvert.DeserializeObject<SnapshotSection>(section.Data)),
        };
    }

    public async Task<SnapshotModel> CreateDeviceSnapshot(DeviceModel deviceModel, Dictionary<string, string> mcTokens, string? assumeRoleTokenId = null)
    {
        ArgumentNullException.ThrowIfNull(deviceModel);
        var snapshot = await _acquisition.GetDeviceSnapshotFromMobiControlAsync(deviceModel, mcTokens ?? [], assumeRoleTokenId);
        _transformation.DisplayOptions = DisplayOptions;
        // Every section taken is shown, each under its own name.
        return _transformation.TransformSnapshot(snapshot, snapshot.Sections.Keys.ToDictionary(key => key, key => key));
    }
}
