/*
 * Leaves DateTime values unchanged on write and marks values read from the database as UTC.
 */
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Dratavo.DorriRo.LocationService.Database.Access.Framework;

public class UtcValueConverter : ValueConverter<DateTime, DateTime>
{
    /// <summary>
    /// SpecifyKind changes only the Kind, not the clock value: a stored 08:30 reads back as 08:30
    /// UTC.
    /// </summary>
    public UtcValueConverter()
        : base(v => v, v => DateTime.SpecifyKind(v, DateTimeKind.Utc))
    {
    }
}
