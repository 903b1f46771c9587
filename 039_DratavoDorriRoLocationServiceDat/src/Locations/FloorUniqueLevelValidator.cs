/*
 * Async FluentValidation check that a floor's level is not already used by another floor of the
 * same building. It queries the Locations rows (LocationDataModel) rather than Floor, matches
 * buildings by PlaceId, and returns the negation of the existence test.
 */
using FluentValidation;
using FluentValidation.Validators;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

internal class FloorUniqueLevelValidator : IAsyncPropertyValidator<Floor, int>
{
    private readonly IDbContextFactory _contextFactory;

    public FloorUniqueLevelValidator(IDbContextFactory contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<bool> IsValidAsync(ValidationContext<Floor> context, int value, CancellationToken cancellation)
    {
        var dbContext = _contextFactory.CreateContext();

        // Excluding the floor's own Id lets an unchanged floor be saved again. For example, level
        // 2 fails only if another floor of that building already has level 2.
        var exists = await dbContext.ExecuteQueryAsync<LocationDataModel, bool>(
            q => q.AnyAsync(
                l => l.FloorLevel == value
                     && l.Id != context.InstanceToValidate.Id
                     && l.Building.PlaceId == context.InstanceToValidate.Building.PlaceId,
                cancellation));

        return !exists;
    }

    public string GetDefaultMessageTemplate(string errorCode)
        => "Floor level must be unique within building";

    public string Name => nameof(FloorUniqueLevelValidator);
}
