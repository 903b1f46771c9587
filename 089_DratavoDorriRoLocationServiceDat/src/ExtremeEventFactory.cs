/*
 * Deserializes a JSON object into the requested event type, reusing one serializer options
 * instance built at construction; a null object throws ArgumentNullException, and the return type
 * allows null.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;

internal class ExtremeEventFactory : IExtremeEventFactory {
    private readonly JsonSerializerOptions _serializerOptions;
    public ExtremeEventFactory() {
        _serializerOptions = new JsonSerializerOptions().ConfigureDefaultOptions();
    }

    public TEvent? CreateEvent<TEvent>(JsonObject obj) where TEvent : class {
        if (obj == null)  {
            throw new ArgumentNullException(nameof(obj));
        }
        
        return JsonSerializer.Deserialize<TEvent>(obj, _serializerOptions);
    }
}
