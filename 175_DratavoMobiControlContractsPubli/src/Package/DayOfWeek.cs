namespace Dratavo.MobiControl.Contracts.PublicApi.Package
{
    /// <summary>
    /// The type of schedule which can be set for a deployment rule
    /// </summary>
    public enum DayOfWeek
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Daily = 7,
        Weekday = 8,
        Weekend = 9
    }
}
