namespace Dratavo.Insight.DeviceAnalysis.Api.Models;

public enum BatchDataProcessingMode
{
    FullImport,
    DataSync
}
