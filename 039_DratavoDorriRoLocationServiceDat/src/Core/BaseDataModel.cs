/*
 * Base record for stored entities, holding an id, the creator and the validity timestamps, with
 * every timestamp set through these properties given a UTC kind.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dratavo.DorriRo.LocationService.Database.Access.Core;

public record BaseDataModel
{
    [Required]
    public Guid Id { get; protected internal set; }

    [NotMapped]
    private DateTime _createdDateValue;

    [Required]
    public Guid CreatedBy { get; protected internal set; }
    
    [Required]
    public DateTime CreatedDate
    {
        get => _createdDateValue;
        protected internal set => _createdDateValue = AdjustToUtc(value);
    }

    public Guid ModifiedBy { get; protected internal set; }
    
    [NotMapped]
    private DateTime _validFrom = DateTime.UtcNow;
    public DateTime ValidFrom
    {
        get => _validFrom;
        internal set => _validFrom = AdjustToUtc(value);
    }

    /// <summary>
    /// Not stored. It reports ValidFrom, which starts at the construction time in UTC.
    /// </summary>
    [NotMapped]
    public DateTime ModifiedDate => ValidFrom;

    public BaseDataModel()
    {
        _createdDateValue = DateTime.UtcNow;
    }

    /// <summary>
    /// Only relabels Unspecified values as Utc and does not shift the clock, so 10:00 Unspecified
    /// becomes 10:00 Utc. Local and Utc values pass through unchanged.
    /// </summary>
    internal static DateTime AdjustToUtc(DateTime value)
    {
        return value.Kind == DateTimeKind.Unspecified
            ? DateTime.SpecifyKind(value, DateTimeKind.Utc)
            : value;
    }
}
