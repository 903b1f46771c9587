namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// The kind of a stored report.
    /// </summary>
    public enum ReportType
    {
        Standard = 0,
        Custom = 1,
        CustomReport = Custom,
        Web = 2,
        TenantMigration = 3,
        AppUsagePerDevice = 4,
    }
}
