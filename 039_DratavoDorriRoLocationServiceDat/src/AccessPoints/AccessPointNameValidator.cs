/*
 * Rejects an access point name already used by another access point placed on the same floor
 * image. The floor image comes from the model being validated. The check is skipped when a base
 * MAC address is set or no image is known. Otherwise access points, their placements and image
 * sources are joined in a single query.
 */
using FluentValidation;
using FluentValidation.Validators;

using Microsoft.EntityFrameworkCore;

using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

internal class AccessPointNameValidator(IDbContextFactory contextFactory) : IAsyncPropertyValidator<AccessPointValidationModel, string>
{
    private readonly IDbContextFactory _contextFactory = contextFactory;

    public async Task<bool> IsValidAsync(ValidationContext<AccessPointValidationModel> context, string accessPointName, CancellationToken cancellation)
    {
        // Each validation call opens its own context, which is disposed when the method returns.
        using var dbContext = _contextFactory.CreateContext();

        var apToValidate = context.InstanceToValidate;
        // LocationImageId wins. For example, with LocationImageId null and a placement
        // FloorImageId of 7, the check uses image 7.
        var locationImageId = apToValidate.LocationImageId ?? apToValidate.AccessPointPlacementModel?.FloorImageId;

        // We allow duplicate names when we are dealing with APs with base mac address.
        if (apToValidate.BaseMacAddress != null || !locationImageId.HasValue) return true;

        // We perform the validation ourselves here as FluentValidatiion performs IsUnique validation against all the location image.
        // However, we only need to validate duplicate names within the same location image.
        var duplicates = await dbContext.GetQuery<AccessPointDataModel>()
            .Where(ap => ap.Name == accessPointName && ap.Id != apToValidate.Id)
            .Join(
                dbContext.GetQuery<AccessPointPlacementModel>(),
                ap => ap.Id,
                apPlacement => apPlacement.AccessPointId,
                (ap, apPlacement) => new { ap.Name, apPlacement.AccessPointId, apPlacement.FloorImageId}
            ).Where(apl => apl.FloorImageId == locationImageId).Join(
                dbContext.GetQuery<LocationImageSource>(),
                duplicate => duplicate.FloorImageId,
                locImg => locImg.Id,
                (dup, imgSource) => new
                {
                    dup.AccessPointId,
                    dup.Name,
                    imgSource.Id
                })
            .ToListAsync(cancellation);

        // The query excludes the model's own Id, so an existing access point saved with its
        // current name still passes. A match also needs an existing image source row.
        return duplicates.Count == 0;
    }

    /// <summary>
    /// FluentValidation uses this message whenever IsValidAsync returns false.
    /// </summary>
    public string GetDefaultMessageTemplate(string errorCode) => "AccessPoint name must be unique when BaseMacAddress is null";

    public string Name => nameof(AccessPointNameValidator);
}
