/*
 * Contract for a source that returns all LandanixStatusData records as a single collection.
 */
using System.Collections.Generic;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Providers;

public interface ILandanixStatusDataProvider
{
    ICollection<LandanixStatusData> GetAll();
}
