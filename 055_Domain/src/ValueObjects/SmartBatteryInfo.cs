using System.Diagnostics.CodeAnalysis;

namespace Domain.ValueObjects;

/// <summary>
/// SmartBatteryInfo - информация о состоянии батареи
/// </summary>
[SuppressMessage("Design", "CA1724:Type names should not match namespaces", Justification = "Название типа хорошее")]
public record SmartBatteryInfo()
{
    /// <summary>
    /// Название пакета
    /// </summary>
    public required string PackageName {get; set;}

    /// <summary>
    /// Слот
    /// </summary>
    public required int Slot { get; set; }

    /// <summary>
    /// ID
    /// </summary>
    public required string BatteryId { get; set; }


    /// <summary>
    /// Текущий устройство, либо от 0 до 100, или от 0 до 1
    /// </summary>
    public required int CurrentCharge { get; set; }


    /// <summary>
    /// Текущий ёмкость устройства, только абсолютные значения, капец
    /// </summary>
    public required int CurrentCapacity { get; set; }

    /// <summary>
    /// Count зарядки
    /// </summary>
    public required int CycleCount { get; set; }

    /// <summary>
    /// Производитель
    /// </summary>
    public required string Manufacturer { get; set; }

    /// <summary>
    /// Серийный номер батареи
    /// </summary>
    public required string SerialNo { get; set; }

    /// <summary>
    /// Дата производства
    /// </summary>
    public required string ManufacturerDate { get; set; }

    /// <summary>
    /// Серийный номер (PartNumber) батареи производителя
    /// </summary>
    public required string PartNumber { get; set; }

    /// <summary>
    /// Значение того, насколько аккумулятор стал плох, Health
    /// </summary>
    public required int Health { get; set; }

    /// <summary>
    /// Базовый номинал ёмкости батареи, w MaH
    /// </summary>
    public required int RatedCapacity { get; set; }

    /// <summary>
    /// Current батареи, в процентах, капец
    /// </summary>
    public required int Level { get; set; }
}
