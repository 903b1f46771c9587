/*
 * Chart point: a queue name with its support request count.
 */
namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    public class SupportQueueChartData
    {
        public string Name { get; set; }
        public int SrCount { get; set; }
    }
}
