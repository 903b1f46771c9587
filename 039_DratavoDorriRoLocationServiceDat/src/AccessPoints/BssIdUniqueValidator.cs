/*
 * Checks, as an async FluentValidation property rule, that a BSSID string converts to bytes and is
 * not already held by another stored row. Each check that needs the database opens its own context
 * from the factory and disposes it when it finishes.
 */
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Validators;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

internal class BssIdUniqueValidator : IAsyncPropertyValidator<BssIdInfoValidationModel, string>
{
    private readonly IDbContextFactory _contextFactory;

    public BssIdUniqueValidator(IDbContextFactory contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<bool> IsValidAsync(
        ValidationContext<BssIdInfoValidationModel> context,
        string value,
        CancellationToken cancellation)
    {
        var bssIdBytes = MacAddressValidator.ConvertToBytes(value);
        if (bssIdBytes is null)
        {
            // A string that cannot be converted fails even for imported models.
            return false;
        }

        // Imported models skip the database lookup, so they pass once they convert.
        if (context.InstanceToValidate.IsImported)
        {
            return true;
        }

        using var dbContext = _contextFactory.CreateContext();
        // The row with the same Id is excluded, so saving a record unchanged does not match
        // itself. Any other match means a duplicate, so the result is negated.
        return !await dbContext.ExecuteQueryAsync<BssIdDataModel, bool>(q => q.AnyAsync(e => e.BssId == bssIdBytes &&
                                                                                            e.Id != context.InstanceToValidate.Id,
            cancellation));
    }

    /// <inheritdoc />
    public string GetDefaultMessageTemplate(string errorCode)
        => "Bssid name must be unique";

    public string Name => nameof(BssIdUniqueValidator);
}
