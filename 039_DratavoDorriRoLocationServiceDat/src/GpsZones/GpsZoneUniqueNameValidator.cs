/*
 * Async FluentValidation rule that requires a GPS zone's name to be unused within its
 * McInstanceId. Each call opens its own database context and checks whether any stored zone has
 * both the same Name and the same McInstanceId as the instance being validated.
 */
using FluentValidation;
using FluentValidation.Validators;

using Microsoft.EntityFrameworkCore;

using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;

namespace Dratavo.DorriRo.LocationService.Database.Access.GpsZones;

internal sealed class GpsZoneUniqueNameValidator(IDbContextFactory contextFactory) : IAsyncPropertyValidator<GpsZone, string>
{
    private readonly IDbContextFactory _contextFactory = contextFactory;

    public async Task<bool> IsValidAsync(
        ValidationContext<GpsZone> context,
        string value,
        CancellationToken cancellation)
    {
        using var dbContext = _contextFactory.CreateContext();
        // Negates AnyAsync, so the rule passes only when no match exists. For example, "North"
        // under instance A passes when "North" is stored only under instance B.
        return false == await dbContext.ExecuteQueryAsync<GpsZone, bool>(q =>
            q.AnyAsync(
                l => l.Name == value && l.McInstanceId == context.InstanceToValidate.McInstanceId,
                cancellation));
    }

    public string GetDefaultMessageTemplate(string errorCode)
    {
        return "Gps Zone Name must be unique within McInstanceId";
    }

    public string Name { get; } = nameof(GpsZoneUniqueNameValidator);
}
