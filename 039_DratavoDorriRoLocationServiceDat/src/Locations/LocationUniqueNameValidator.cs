using FluentValidation;
using FluentValidation.Validators;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

/// <summary>
/// Validates that a location name is unique within the building.
/// </summary>
internal class LocationUniqueNameValidator
    : IAsyncPropertyValidator<Floor, string>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LocationUniqueNameValidator"/> class.
    /// </summary>
    /// <param name="contextFactory">The database context factory.</param>
    public LocationUniqueNameValidator(IDbContextFactory contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// Validates that the location name is unique within the building.
    /// </summary>
    /// <param name="context">The validation context.</param>
    /// <param name="value">The value to validate.</param>
    /// <param name="cancellation">Cancellation token.</param>
    /// <returns><c>true</c> if valid; otherwise, <c>false</c>.</returns>
    public async Task<bool> IsValidAsync(ValidationContext<Floor> context, string value, CancellationToken cancellation)
    {
        // A new context is created on every call rather than shared across validations.
        IDbContext dbContext = _contextFactory.CreateContext();

        // True only when no other location has this name and a building with the same PlaceId.
        // Excluding the instance's own Id lets an unchanged name pass on update.
        return !await dbContext.ExecuteQueryAsync<LocationDataModel, bool>((q) => q.AnyAsync(l => l.Name == value && l.Id != context.InstanceToValidate.Id && l.Building.PlaceId == context.InstanceToValidate.Building.PlaceId, cancellation));
    }

    /// <summary>
    /// Gets the default error message template.
    /// </summary>
    /// <param name="errorCode">The error code.</param>
    /// <returns>The message template.</returns>
    public string GetDefaultMessageTemplate(string errorCode)
    {
        // The fixed template ignores errorCode.
        return "Location name must be unique within building";
    }

    /// <summary>
    /// Gets the name of the validator.
    /// </summary>
    public string Name => "LocationUniqueNameValidator";

    private readonly IDbContextFactory _contextFactory;
}
