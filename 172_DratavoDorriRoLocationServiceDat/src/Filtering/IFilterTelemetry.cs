/*
 * Names the filter meter and its counters, and gives default methods that increment each counter
 * by one through the single Increment method that implementers supply.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

public interface IFilterTelemetry
{
    public const string MeterName = "EventProcessing.EventFilter";

    public const string SuccessfulEventsCounter = "successful-events-counter";
    public const string InvalidConfidenceCounter = "invalid-confidence-counter";
    public const string InvalidOperationSystemCounter = "invalid-operation-system-counter";
    public const string InvalidRssiCounter = "invalid-rssi-counter";
    public const string NotManagedCounter = "unmanaged-counter";

    /// <summary>
    /// Every default method below ignores the returned value.
    /// </summary>
    int Increment(string counterName, int increment = 1);

    void IncrementSuccessfulEventsCounter()
    {
        Increment(SuccessfulEventsCounter);
    }

    void IncrementInvalidConfidenceCounter()
    {
        Increment(InvalidConfidenceCounter);
    }

    void IncrementInvalidOperationSystemCounter()
    {
        Increment(InvalidOperationSystemCounter);
    }

    void IncrementInvalidRssiCounter()
    {
        Increment(InvalidRssiCounter);
    }

    /// <summary>
    /// Wired to NotManagedCounter, whose metric name is unmanaged-counter.
    /// </summary>
    void IncrementUnmanagedCounter()
    {
        Increment(NotManagedCounter);
    }
}
