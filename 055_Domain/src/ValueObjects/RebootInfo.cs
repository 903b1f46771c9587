namespace Domain.ValueObjects;

/// <summary>
/// RebootInfo - информация о перезагрузке устройства
/// </summary>
public record RebootInfo
{
    /// <summary>
    /// Instance id
    /// </summary>
    public required long InstanceId { get; init; }

    /// <summary>
    /// Время перезагрузки
    /// </summary>
    public required DateTimeOffset RebootTime { get; init; }
};
