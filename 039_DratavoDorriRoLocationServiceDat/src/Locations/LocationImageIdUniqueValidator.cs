using FluentValidation;
using FluentValidation.Validators;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

/// <summary>
/// Ensures a location image belongs to at most one location.
/// </summary>
internal class LocationImageIdUniqueValidator(IDbContextFactory contextFactory) : IAsyncPropertyValidator<Floor, Guid>
{
    private readonly IDbContextFactory _contextFactory = contextFactory;

    /// <summary>
    /// No empty-Guid check is made, so every value goes through the lookup.
    /// </summary>
    public async Task<bool> IsValidAsync(ValidationContext<Floor> context, Guid value, CancellationToken cancellation)
    {
        // Each data model can only exist in a single mapping, check database to ensure this
        IDbContext dbContext = this._contextFactory.CreateContext();
        bool exists = await dbContext.ExecuteQueryAsync<LocationDataModel, bool>(q =>
            q.AnyAsync(l => l.LocationImageId == value && l.Id != context.InstanceToValidate.Id, cancellation));

        // Valid if it doesn't exist, else it already exists so invalid
        return !exists;
    }

    public string GetDefaultMessageTemplate(string errorCode) => "A Location Image can only be associated with one location";

    public string Name => "LocationImageIdUniqueValidator";
}
