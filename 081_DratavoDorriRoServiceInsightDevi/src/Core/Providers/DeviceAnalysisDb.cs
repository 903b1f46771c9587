/*
 * Database targets: Cook is 0, DW is 1 and All is 2.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers
{
    public enum DeviceAnalysisDb
    {
        Cook = 0, DW, All
    }
}
