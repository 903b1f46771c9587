using System;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;

/// <summary>
/// Accepts event times that lie ahead of the current time only within the range set at
/// initialization.
/// </summary>
public interface IEventTimeValidator
{
    /// <summary>
    /// <para>Check time if time value point to the future within the range given upon initialization</para>
    /// This implementation designed to handle device events time mismatch
    /// </summary>
    /// <param name="eventTime">assumed event time to validate</param>
    /// <returns>True if event time value is valid, False other way</returns>
    bool Validate(DateTimeOffset eventTime);

}
