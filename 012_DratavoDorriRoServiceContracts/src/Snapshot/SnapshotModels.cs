namespace Dratavo.DorriRo.Service.Contracts.Snapshot;

/// <summary>
/// Formats in which a snapshot's images are returned.
/// </summary>
public enum SnapshotFormat
{
    Jpeg,
    Png,
    Base64,
}

public class SnapshotDisplayOptions
{
    public SnapshotFormat SnapshotFormat { get; set; }

    /// <summary>
    /// Minutes added to UTC times when they are formatted.
    /// </summary>
    public int TimeZoneOffset { get; set; }
}

/// <summary>
/// A property of a snapshot section: its display name and value.
/// </summary>
public class SnapshotProperty
{
    public string Key { get; set; }

    public string DisplayName { get; set; }

    public object Value { get; set; }
}

public class SnapshotSection
{
    public string Key { get; set; }

    public string DisplayName { get; set; }

    public Dictionary<string, SnapshotProperty> Properties { get; set; } = [];

    public List<Dictionary<string, SnapshotProperty>> Rows { get; set; } = [];
}

/// <summary>
/// The state of a device captured at one moment, in named sections.
/// </summary>
public class SnapshotModel
{
    public Guid SnapshotId { get; set; }

    public string DeviceId { get; set; }

    public string DeviceName { get; set; }

    public string McDeviceId { get; set; }

    public int McConnectionId { get; set; }

    public string Family { get; set; }

    public DateTime SnapshotDate { get; set; }

    public Dictionary<string, SnapshotSection> Sections { get; set; } = [];
}
