namespace Domain.ValueObjects;

/// <summary>
/// Data usage snapshot for one interval; every property is mutable, so it can change after being
/// used as a dictionary key or compared.
/// </summary>
public record DeviceDataUsageInfo
{
    private int _networkType;
    private DateTimeOffset _startTime;
    private DateTimeOffset _endTime;
    private long _downloadBytes;
    private long _uploadBytes;
    private int _isRoaming;
    private int _state;
    private int _defaultNetworkStatus;
    private int _metered;
    private int _tag;

    /// <summary>
    /// Flag-like fields such as IsRoaming and Metered are plain ints with no enforced range.
    /// </summary>
    public int NetworkType { get => this._networkType; set => this._networkType = value; }
    public DateTimeOffset StartTime { get => this._startTime; set => this._startTime = value; }
    public DateTimeOffset EndTime { get => this._endTime; set => this._endTime = value; }
    public long DownloadBytes { get => this._downloadBytes; set => this._downloadBytes = value; }
    public long UploadBytes { get => this._uploadBytes; set => this._uploadBytes = value; }
    public int IsRoaming { get => this._isRoaming; set => this._isRoaming = value; }
    public int State { get => this._state; set => this._state = value; }
    public int DefaultNetworkStatus { get => this._defaultNetworkStatus; set => this._defaultNetworkStatus = value; }
    public int Metered { get => this._metered; set => this._metered = value; }
    public int Tag { get => this._tag; set => this._tag = value; }
}
