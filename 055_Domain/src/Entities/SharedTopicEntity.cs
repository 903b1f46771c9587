/*
 * Pairs a required int topic id with a required string payload; both are settable.
 */
namespace Domain.Entities;

public record SharedTopicEntity : Abstractions.BaseAuditableEntity
{
    public required int TopicId { get; set; }
    public required string Data { get; set; }
}
