/*
 * Declares the standard event counter names and exposes one counter operation, Increment, with
 * shorthand default methods that each add one to a named standard counter.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Common;

public interface IDataAdapterTelemetry
{
    /// <summary>
    /// These names become the gauge instrument names published by DataAdapterTelemetry.
    /// </summary>
    public const string SuccessfulEventsCounter = "successful-event-counter";
    public const string InvalidEventCounter = "invalid-event-counter";
    public const string InvalidFloorCounter = "invalid-floor-counter";
    public const string InvalidArrivedTimeCounter = "invalid-arrived-time-counter";
    public const string InvalidAuthorizationCounter = "invalid-authorization-counter";

    int Increment(string counterName, int increment = 1);

    /// <summary>
    /// As default interface members, these are callable only through an IDataAdapterTelemetry
    /// reference, and they discard the new count that Increment returns.
    /// </summary>
    public void IncrementSuccessfulEventsCounter() => Increment(IDataAdapterTelemetry.SuccessfulEventsCounter);
    public void IncrementInvalidEventCounter() => Increment(IDataAdapterTelemetry.InvalidEventCounter);
    public void IncrementInvalidFloorCounter() => Increment(IDataAdapterTelemetry.InvalidFloorCounter);
    public void IncrementInvalidArrivedTimeCounter() => Increment(IDataAdapterTelemetry.InvalidArrivedTimeCounter);
    public void IncrementInvalidAuthorizationCounter() => Increment(IDataAdapterTelemetry.InvalidAuthorizationCounter);
}
