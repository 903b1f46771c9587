using FluentValidation;
using FluentValidation.Validators;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

/// <summary>
/// Ensures a provider's incoming floor id is linked to at most one location.
/// </summary>
internal class LocationFloorMappingValidator(IDbContextFactory contextFactory) : IAsyncPropertyValidator<Floor, string?>
{
    private readonly IDbContextFactory _contextFactory = contextFactory;

    public async Task<bool> IsValidAsync(ValidationContext<Floor> context, string? value, CancellationToken cancellation)
    {
        // A null id links to nothing and always passes.
        if (value is null)
        {
            return true;
        }

        // Each data model can only exist in a single mapping, check database to ensure this
        IDbContext dbContext = this._contextFactory.CreateContext();
        // The location being validated is excluded, so saving it again with its own id still
        // passes.
        bool exists = await dbContext.ExecuteQueryAsync<LocationDataModel, bool>(q =>
            q.AnyAsync(l => l.IncomingId == value &&
                l.DataProviderId == context.InstanceToValidate.DataProviderId && l.Id != context.InstanceToValidate.Id, cancellation));

        // Valid if it doesn't exist, else it already exists so invalid
        return !exists;
    }

    public string GetDefaultMessageTemplate(string errorCode) => "A Data Provider Floor can only be associated with one location";

    public string Name => "LocationFloorMappingValidator";
}
