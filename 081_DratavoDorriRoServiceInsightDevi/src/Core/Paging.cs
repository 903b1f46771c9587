/*
 * Carries paging and sort options; page size defaults to 50, and Order yields "DESC" or "ASC" from
 * DescendingOrder.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core
{
    public class Paging
    {
        public string Order => DescendingOrder ? "DESC" : "ASC";

        public int PageSize { get; set; } = 50;

        public int PageSkip { get; set; }

        public string OrderBy { get; set; }

        public bool DescendingOrder { get; set; }
    }
}
