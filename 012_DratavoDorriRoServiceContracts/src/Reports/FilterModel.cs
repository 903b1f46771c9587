using Dratavo.DorriRo.Service.Contracts.Insight;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// Selects the reports of one profile (or pool) and dashboard.
    /// </summary>
    public class FilterModel
    {
        public int? ProfileId { get; set; }

        public ProfileType? ProfileTypeId { get; set; }

        public string BaselineId { get; set; }
    }
}
