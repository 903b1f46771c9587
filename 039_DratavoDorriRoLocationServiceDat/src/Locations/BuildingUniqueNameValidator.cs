/*
 * Async FluentValidation check that a building's name is not taken by another building, where
 * buildings are told apart by PlaceId. Each call creates a context from the factory and reports
 * valid when no other match exists.
 */
using FluentValidation;
using FluentValidation.Validators;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

internal class BuildingUniqueNameValidator(IDbContextFactory contextFactory) : IAsyncPropertyValidator<Building, string>
{
    private readonly IDbContextFactory _contextFactory = contextFactory;

    public async Task<bool> IsValidAsync(ValidationContext<Building> context, string value, CancellationToken cancellation)
    {
        var dbContext = _contextFactory.CreateContext();

        // Rows with the validated PlaceId are excluded, so a building never clashes with its own
        // stored name.
        return !await dbContext.ExecuteQueryAsync<Building, bool>(
            q => q.AnyAsync(l => l.Name == value && l.PlaceId != context.InstanceToValidate.PlaceId, cancellation));
    }

    public string GetDefaultMessageTemplate(string errorCode)
        => "Building name must be unique";

    public string Name => nameof(BuildingUniqueNameValidator);
}
