namespace Dratavo.MobiControl.Contracts.PublicApi.Email
{
    /// <summary>
    /// The type of schedule which can be set for email
    /// </summary>
    public enum EmailScheduleType
    {
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
        Sunday,
        Daily,
        Weekday,
        Weekend
    }
}
