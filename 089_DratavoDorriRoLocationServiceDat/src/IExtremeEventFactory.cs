/*
 * Declares an internal factory that builds an event of a caller-chosen class from a JSON object.
 */
using System.Text.Json.Nodes;

using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;

internal interface IExtremeEventFactory
{
    TEvent CreateEvent<TEvent>(JsonObject obj)
        where TEvent : class;
}
