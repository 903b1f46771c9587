using System.Collections.Generic;
using Dratavo.Insight.DeviceAnalysis.Api.Models;

namespace Dratavo.Insight.DeviceAnalysis.Api.Providers;

public interface ILandanixStatusDataProvider
{
    ICollection<LandanixStatusData> GetAll();
}
