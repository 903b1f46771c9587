/*
 * Pairs a device model with its capacity config, device count and last-update text; without
 * attributes, serializers use property names like rcap unchanged.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public class RatedCapacity
    {
        public int ModelId { get; set; }
        public CapacityConfig Config { get; set; }
        public string ModelName { get; set; }
        public int Devices { get; set; }
        public string LastUpdated { get; set; }
    }

    public class CapacityConfig
    {
        public int rcap { get; set; }
        public string notes { get; set; }
    }
}
