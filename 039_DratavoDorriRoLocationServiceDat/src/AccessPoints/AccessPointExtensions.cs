/*
 * Converts access points between the API model and the database model, and removes orphaned rows.
 * ToDataModel either fills a fresh data model or updates a loaded one, matching BssIds by their
 * address bytes, and ToAccessPoint maps the other way. The two cleanup methods run bulk deletes in
 * the database, one for access points without placements and one for BssIds without an access
 * point.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.EntityFrameworkCore;

using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

internal static class AccessPointExtensions
{
    /// <summary>
    /// When original is given, the loaded entity is updated in place and keeps its own creation
    /// fields. Without it, a new model is built and takes its creation fields from the access
    /// point.
    /// </summary>
    public static AccessPointDataModel ToDataModel(this AccessPoint model, AccessPointDataModel? original = null)
    {
        var result = original ?? new AccessPointDataModel();

        result.Id = model.Id;
        result.Name = model.Name;
        result.Manufacturer = model.Manufacturer;
        result.Model = model.Model;
        result.BaseMacAddress = MacAddressValidator.ConvertToBytes(model.BaseMacAddress);
        result.NameModifiedByUser = model.NameModifiedByUser;

        if (model.AccessPointPlacementModel is not null)
        {
            var placementModel = model.AccessPointPlacementModel;
            // The placement is tied to the access point id and stamped with its ValidFrom, and
            // ModifiedBy is filled only when the placement has none.
            placementModel.AccessPointId = result.Id;

            placementModel.ModifiedBy ??= model.ModifiedBy;
            placementModel.ValidFrom = model.ValidFrom;
            result.AccessPointPlacementModels.Add(placementModel);
        }

        // A null ModifiedBy on the access point keeps the value already on result.
        result.ModifiedBy = model.ModifiedBy ?? result.ModifiedBy;

        if (original is null)
        {
            result.CreatedBy = model.CreatedBy ?? result.CreatedBy;
            result.CreatedDate = model.CreatedDate;

            result.BssIds = model.BssIds.Select(bssid => bssid.ToDataModel()).ToList();

            if (model.AccessPointPlacementModel is not null)
            {
                // Only a new access point passes its creation stamp on to the placement.
                model.AccessPointPlacementModel.CreatedBy = model.CreatedBy;
                model.AccessPointPlacementModel.CreatedDate = model.CreatedDate;
            }
        }
        else
        {
            result.BssIds = model.BssIds.Select(bssIdInfo =>
            {
                // PhysicalAddress.Parse throws FormatException on an unparsable BssId. For
                // "00-11-22-33-44-55" it gives six bytes, which SequenceEqual compares with the
                // stored ones. Stored BssIds missing from the access point are left out of the new
                // list.
                var bssId = global::System.Net.NetworkInformation.PhysicalAddress.Parse(bssIdInfo.BssId).GetAddressBytes();
                var bssIdModel = original.BssIds.FirstOrDefault(b => b.BssId is not null && b.BssId.SequenceEqual(bssId));
                return bssIdInfo.ToDataModel(bssIdModel);
            }).ToList();
        }

        return result;
    }

    [return: NotNullIfNotNull(nameof(dataModel))]
    public static AccessPoint? ToAccessPoint(this AccessPointDataModel? dataModel)
    {
        if (dataModel is null)
        {
            return null;
        }

        return new AccessPoint
        {
            Id = dataModel.Id,
            Name = dataModel.Name,
            Manufacturer = dataModel.Manufacturer,
            Model = dataModel.Model,
            BssIds = dataModel.BssIds.Select(bssid => bssid.ToBssIdInfoModel()).ToList(),
            BaseMacAddress = dataModel.BaseMacAddress != null ? MacAddressValidator.ConvertToDisplayString(dataModel.BaseMacAddress) : null,
            NameModifiedByUser = dataModel.NameModifiedByUser,
            AccessPointPlacementModel = dataModel.AccessPointPlacementModels.SingleOrDefault(),
            CreatedBy = dataModel.CreatedBy,
            ModifiedBy = dataModel.ModifiedBy,
            CreatedDate = dataModel.CreatedDate,
            ValidFrom = dataModel.ValidFrom,
        };
    }

    /// <summary>
    /// Deletes each access point that no placement refers to, in one database statement that
    /// bypasses the change tracker, and returns true only when at least one row was deleted.
    /// </summary>
    public static async Task<bool> CleanupAccessPoints(this IDbContext context, CancellationToken token)
    {
        var placements = context.GetQuery<AccessPointPlacementModel>();
        var deleted = await context.GetQuery<AccessPointDataModel>()
                                   .Where(ap => !placements.Any(p => p.AccessPointId == ap.Id))
                                   .ExecuteDeleteAsync(token);
        return 0 < deleted;
    }

    /// <summary>
    /// Deletes, inside the database, every BssId left without an access point, and returns true
    /// only when at least one was deleted.
    /// </summary>
    public static async Task<bool> CleanupBssIds(this IDbContext context, CancellationToken token)
    {
        var deleted = await context.GetQuery<BssIdDataModel>()
                                   .Where(b => b.AccessPointId == null)
                                   .ExecuteDeleteAsync(token);
        return 0 < deleted;
    }
}
