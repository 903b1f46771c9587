namespace Domain.ValueObjects;

public record DeviceDropInfo
{
    private double _accel;

    /// <summary>
    /// Computed on every read, so this is the read time in Unix seconds, not the drop time.
    /// </summary>
    public long Time => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    public double Acceleration { get => _accel; set => _accel = value; }
}
