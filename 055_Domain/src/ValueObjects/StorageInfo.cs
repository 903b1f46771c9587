/*
 * Holds internal and external storage totals and free amounts. It derives used amounts and
 * whole-number percentages across both together.
 */
namespace Domain.ValueObjects;

public record StorageInfo
{
    public required long InternalTotal { get; set; }
    public required long InternalFree { get; set; }
    public required long ExternalTotal { get; set; }

    public required long ExternalFree { get; set; }

    public long InternalUsed => InternalTotal - InternalFree;
    public long ExternalUsed => ExternalTotal - ExternalFree;

    public int UsedPercentage
    {
        get
        {
            var totalStorage = InternalTotal + ExternalTotal;
            var usedStorage = InternalUsed + ExternalUsed;

            // Integer division truncates: a total of 300 with 200 used gives 66. A zero total
            // returns 0 instead of dividing by zero.
            return totalStorage != 0 ? (int)(usedStorage * 100 / totalStorage) : 0;
        }
    }

    /// <summary>
    /// Continuing the example, 100 - 66 gives 34.
    /// </summary>
    public long FreePercentage => 100 - UsedPercentage;
}
