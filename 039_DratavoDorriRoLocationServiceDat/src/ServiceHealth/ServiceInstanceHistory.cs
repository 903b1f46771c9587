
/*
 * Adds one history row's validity period to a service instance and works out whether the instance
 * can be treated as offline at a given moment. An update counts as missed after 1.5 update
 * intervals.
 */
namespace Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;

public record ServiceInstanceHistory : ServiceInstance
{
    private const float MissedUpdateThreshold = 1.5f;
    public DateTime ValidFrom { get; set; }
    public DateTime ValidTo { get; set; }

    public DateTime OfflineSince =>
        IsOnline ? ValidFrom.AddSeconds(MissedUpdateThreshold * UpdateFrequency) : ValidFrom;

    public bool CanBeConsideredOfflineAt(DateTime at) =>
        IsOnline switch
        {
            false => true,
            true when at < ValidFrom || ValidTo < at => ValidTo != DateTime.MaxValue && MissedUpdate(ValidTo),
            true when ValidTo == DateTime.MaxValue => MissedUpdate(at),
            _ => MissedUpdate(ValidTo) && at > OfflineSince
        };

    /// <summary>
    /// For example, with UpdateFrequency 10 the allowed gap is 15 seconds, so a moment 16 seconds
    /// after ValidFrom returns true.
    /// </summary>
    public bool MissedUpdate(DateTime at) => at.Subtract(ValidFrom) > TimeSpan.FromSeconds(MissedUpdateThreshold * UpdateFrequency);
}
