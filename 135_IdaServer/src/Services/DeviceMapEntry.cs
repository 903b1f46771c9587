/*
 * DeviceConfig parses its JSON payload in the constructor, so malformed text throws there.
 * DeviceMapEntry ties a device id to lists of database and device config ids.
 */
using System.Text.Json;

namespace Ida.Server.Services;

public class DeviceConfig(Guid id, string payload, string configType)
{
    public Guid Id { get; } = id;
    public string ConfigType { get; } = configType;
    public JsonDocument Payload { get; } = JsonDocument.Parse(payload);
}

public class DeviceMapEntry
{
    public string MCDeviceId { get; }
    public IReadOnlyList<Guid> DbConfigIds { get; set; }
    public IReadOnlyList<Guid> DeviceConfigIds { get; set; }
    public bool? IsLegacyConfigs { get; set;}
    
    public DeviceMapEntry(
        string mcDeviceId, 
        IReadOnlyList<Guid> dbConfigIds,
        IReadOnlyList<Guid>? deviceConfigIds = null)
    {
        MCDeviceId = mcDeviceId;
        DbConfigIds = dbConfigIds;
        // A null argument becomes an empty list, so readers never see a null here.
        DeviceConfigIds = deviceConfigIds ?? new List<Guid>();
    }
}
