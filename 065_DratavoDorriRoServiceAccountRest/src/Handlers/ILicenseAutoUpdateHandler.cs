namespace Dratavo.DorriRo.Service.Account.RestApi.Handlers
{
    /// <summary>Schedules the next check of a licence with the licence server.</summary>
    public interface ILicenseAutoUpdateHandler
    {
        void ScheduleNextLicenseUpdate(int? mcConnectionId, bool forceRefresh);
    }
}
