namespace Domain.ValueObjects;

/// <summary>
/// AppCategory - категории приложений
/// </summary>
public record AppCategory
{
    /// <summary>
    /// Приложение из магазина
    /// </summary>
    public bool IsStoreApp { get; init; }

    /// <summary>
    /// Браузер
    /// </summary>
    public bool IsBrowserApp { get; init; }

    /// <summary>
    /// Системное приложение
    /// </summary>
    public bool IsSystemApp { get; init; }
};
