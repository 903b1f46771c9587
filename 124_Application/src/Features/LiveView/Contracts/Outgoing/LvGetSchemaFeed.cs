/*
 * Builds the reply to a schema request, carrying the given schemas with version 3 and state off.
 */
using System.Collections.Generic;
using Application.Features.LiveView.Contracts.Primitives;
using Dratavo.XTSocket.Transform.Models;
using System.Text.Json.Serialization;

namespace Application.Features.LiveView.Contracts.Outgoing;

public record LvGetSchemaFeed : LvMessage
{
    [JsonPropertyName("ver")]
    public int Version { get; set; }
    [JsonPropertyName("scmLst")]
    public List<Schema> ScmLst { get; set; } = new();
    
    public LvGetSchemaFeed(SessionId sessionId, List<Schema> schema)
    {
        Type = "GetXTSchema";
        Mode = "resp";
        Status = "OK";
        SessionId = sessionId;
        State = "off";
        // Keeps the passed list itself, not a copy.
        ScmLst = schema;
        Version = 3;
    }
}
