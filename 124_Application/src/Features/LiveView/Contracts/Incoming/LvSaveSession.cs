/*
 * Incoming save request carrying a save name and numeric save id under short JSON keys.
 */
using System.Text.Json.Serialization;

namespace Application.Features.LiveView.Contracts.Incoming;

public record LvSaveSession : LvMessage
{
    [JsonPropertyName("sName")]
    public string SaveName { get; set; }
    
    [JsonPropertyName("savId")]
    public int SaveId { get; set; }
}
