/*
 * Single-method contract: pass a LiveViewPositionUpdate and get back an IList<int> when processing
 * completes.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

public interface ILiveViewIndoorService
{
    Task<IList<int>> ProcessUpdate(LiveViewPositionUpdate update);
}
