/*
 * Groups a page name, an integer status and battery ids in one string.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public class SbDecomission
    {
        public string SbPage { get; set; }
        public int Status { get; set; }
        public string BatteryIdList { get; set; }
    }
}
