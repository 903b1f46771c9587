using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using MediatR;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Application.Core.PridaraBus;

/// <summary>
/// An empty Current asks for the table list; any other value asks for that table's records.
/// </summary>
public record SendDatabaseEntitiesCommand(string Current = "") : IRequest;

internal class SendDatabaseEntitiesCommandHandler : IRequestHandler<SendDatabaseEntitiesCommand>
{
    private readonly IPridaraConnection  _pipe;
    private readonly IUnsafeRepository _repository;

    public SendDatabaseEntitiesCommandHandler(IPridaraConnection pipe, IUnsafeRepository repository)
    {
        _pipe = pipe;
        _repository = repository;
    }

    public async Task Handle(SendDatabaseEntitiesCommand request, CancellationToken cancellationToken)
    {
        IpcMessage message;

        // Null is treated the same as empty, so both return the table list.
        if (string.IsNullOrEmpty(request.Current))
        {
            // If no current entity is provided, send the list of entity names
            var entityNames = await _repository.GetTables();
            
            message = new()
            {
                Kind = "db_entities",
                Data = new SendDatabaseEntitiesResponse
                {
                    EntityNames = entityNames,
                    Current = entityNames.FirstOrDefault() ?? "",
                    Elements = "[]"
                }
            };
        }
        else
        {
            // Get records for the existing table
            var recordsJson = await _repository.GetRecords(request.Current);
            
            // If table doesn't exist or no records, send empty array
            if (string.IsNullOrEmpty(recordsJson))
            {
                // Keeps elements valid JSON for the reader when the table is missing or empty.
                recordsJson = "[]";
            }

            message = new()
            {
                Kind = "db_entities",
                Data = new SendDatabaseEntitiesResponse
                {
                    EntityNames = new List<string>(),
                    Current = request.Current,
                    Elements = recordsJson
                }
            };
        }

        await _pipe.Write(message, cancellationToken);
    }
}

/// <summary>
/// Represents database entity information
/// </summary>
internal record SendDatabaseEntitiesResponse
{
    /// <summary>
    /// List of entity names (tables)
    /// </summary>
    [JsonPropertyName("tables")]
    public required List<string> EntityNames { get; set; } = [];

    /// <summary>
    /// Current entity name
    /// </summary>
    [JsonPropertyName("current")]
    public required string Current { get; set; } = "";

    /// <summary>
    /// Serialized elements of the current entity
    /// </summary>
    [JsonPropertyName("elements")]
    public required string Elements { get; set; } = "[]";
}
