using System.Collections.Generic;

namespace Ida.Server.Services;

/// <summary>
/// Finds the devices of a live view session.
/// </summary>
internal interface IDratavoSearchService
{
    IReadOnlyCollection<string> GetDevices(int sId);
}
