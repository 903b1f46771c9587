namespace Domain.ValueObjects;

/// <summary>
/// LocationInfo - геолокационная информация
/// </summary>
public record LocationInfo()
{
    /// <summary>
    /// These fields are readonly and set only through init accessors, so a created location cannot
    /// change.
    /// </summary>
    private readonly Coordinate _coordinate;
    /// <summary>
    /// Null here means speed is unavailable, which is distinct from a reading of zero.
    /// </summary>
    private readonly double? _speedMetersPerSecond;
    private readonly double _accuracy;
    /// <summary>
    /// The provider text is stored as given, with no check against the listed sources.
    /// </summary>
    private readonly string _provider;

    /// <summary>
    /// Координаты локации
    /// </summary>
    public required Coordinate Coordinate 
    { 
        get => _coordinate;
        init => _coordinate = value;
    }

    /// <summary>
    /// Скорость движения (м/с)
    /// Null если недоступна
    /// </summary>
    public required double? SpeedMetersPerSecond 
    { 
        get => _speedMetersPerSecond;
        init => _speedMetersPerSecond = value;
    }

    /// <summary>
    /// Точность локации (метры)
    /// </summary>
    public required double Accuracy 
    { 
        get => _accuracy;
        init => _accuracy = value;
    }

    /// <summary>
    /// Источник локации: "GPS", "Network", "Passive"
    /// </summary>
    public required string Provider 
    { 
        get => _provider;
        init => _provider = value;
    }
}
