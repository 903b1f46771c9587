/*
 * Chooses between a full import and a data sync for batch data processing.
 */
namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models;

public enum BatchDataProcessingMode
{
    FullImport,
    DataSync
}
