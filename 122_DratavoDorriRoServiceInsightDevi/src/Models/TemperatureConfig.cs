/*
 * Holds two 16-bit temperature values, cold and hot.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public class TemperatureConfig
    {
        public short TempCold { get; set; }

        public short TempHot { get; set; }
    }
}
