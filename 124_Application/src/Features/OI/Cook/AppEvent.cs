/*
 * Groups app event elements under one required start time; the list starts empty.
 */
namespace Application.Features.OI.Cook;

public record AppEvent
{
    public List<AppEventElement> AppEventAggregate { get; set; } = [];
    public required long StartTime { get; set; }
}
