/*
 * Gives every entity a Guid Id; record equality compares runtime type and all property values.
 */
namespace Domain.Abstractions;

public abstract record BaseEntity
{
    public Guid Id { get; set; }
}
