namespace Domain.ValueObjects;

/// <summary>
/// MemoryInfo - информация о памяти устройства
/// </summary>
/// <param name="Total">Всего памяти (байт)</param>
/// <param name="Free">Свободно памяти (байт)</param>
public record MemoryInfo(long Total, long Free)
    {
        /// <summary>
        /// Всего памяти (байт)
        /// </summary>
        public long Total { get; init; } = Total;
        
        /// <summary>
        /// Доступно памяти (байт)
        /// </summary>
        public long Free { get; init; } = Free;
        
        /// <summary>
        /// Занято памяти (байт)
        /// </summary>
        public long Used => Total - Free;
        
        /// <summary>
        /// Процент свободной памяти
        /// </summary>
        public long FreePercentage => Total != 0 ? (Free * 100) / Total : 0;
        
        /// <summary>
        /// Процент использованной памяти
        /// </summary>
        public long UsedPercentage => 100 - FreePercentage;
    }
