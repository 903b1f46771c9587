/*
 * Stores Wi-Fi access points with their BSSIDs and floor placements. Methods that reach the
 * database each open their own short-lived context from the factory. The create, update and bulk
 * paths all trim the name, run the injected validator through ValidateAccessPoint, convert to data
 * models and stamp audit fields before saving. ImportBulk drops records that fail validation and
 * passes the rest to the data provider for conflict resolution. BulkCreate maps each record's
 * building and floor to a location image and adds a placement at the given position. The read
 * paths list access points on an image, merge local and warehouse BSSIDs, and report which access
 * point already holds a BSSID.
 */
using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using FluentValidation;

using NetTopologySuite.Geometries;

using Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

internal sealed class AccessPointRepository : IAccessPointRepository
{
    private readonly IDbContextFactory _dbContextFactory;
    /// <summary>
    /// Used only by GetAllBssIds to fetch the warehouse BSSIDs.
    /// </summary>
    private readonly IBssIdDataProvider _bssIdDataProvider;
    private readonly IValidator<AccessPointValidationModel> _validator;
    /// <summary>
    /// Used only by ImportBulk, which hands it the validated models and returns its conflict
    /// resolution.
    /// </summary>
    private readonly IAccessPointDataProvider _accessPointDataProvider;
    private readonly ILogger<AccessPointRepository> _logger;

    public AccessPointRepository(
        IDbContextFactory dbContextFactory,
        IBssIdDataProvider bssIdDataProvider,
        IAccessPointDataProvider accessPointDataProvider,
        IValidator<AccessPointValidationModel> validator,
        ILogger<AccessPointRepository> logger)
    {
        ArgumentNullException.ThrowIfNull(dbContextFactory);
        ArgumentNullException.ThrowIfNull(bssIdDataProvider);
        ArgumentNullException.ThrowIfNull(accessPointDataProvider);
        ArgumentNullException.ThrowIfNull(validator);
        ArgumentNullException.ThrowIfNull(logger);

        _dbContextFactory = dbContextFactory;
        _bssIdDataProvider = bssIdDataProvider;
        _accessPointDataProvider = accessPointDataProvider;
        _validator = validator;
        _logger = logger;
    }

    public async Task<AccessPoint> GetById(Guid accessPointId, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // AsSplitQuery loads the placements in a separate query, so the access point columns are
        // not repeated once for each placement row.
        var ap = await context.GetQuery<AccessPointDataModel>()
                 .AsSplitQuery()
                 .Include(a => a.AccessPointPlacementModels)
                 .FirstOrDefaultAsync(a => a.Id == accessPointId, token);
        // A null conversion result becomes a KeyNotFoundException that names the requested id.
        return ap.ToAccessPoint() ?? throw new KeyNotFoundException($"Access Point with id = {accessPointId} not found.");
    }

    public async Task<Guid> Create(AccessPoint request, Guid? locationImageId, CancellationToken token = default)
    {
        // Trimming comes before validation so the validator checks the same name that gets stored.
        // A null Name throws here, before validation runs.
        request.Name = request.Name.Trim();
        await ValidateAccessPoint(request, locationImageId, token);
        var apDataModel = request.ToDataModel();
        SetCreationDetails(apDataModel);
        using var context = _dbContextFactory.CreateContext();
        context.AddOrUpdate(apDataModel);
        await context.SaveChangesAsync(token);
        return apDataModel.Id;
    }

    public async Task<BulkAccessPointConflictResolution> ImportBulk(IEnumerable<AccessPoint> accessPoints, CancellationToken token = default)
    {
        var validatedAccessPoints = new List<AccessPointDataModel>();
        foreach (var ap in accessPoints)
        {
            ap.Name = ap.Name.Trim();
            try
            {
                await ValidateAccessPoint(ap, null, token);
                _logger.LogDebug("Access Point {AccessPointName} has passed validation.", ap.Name);
            }
            catch (ValidationException ex)
            {
                _logger.LogError(ex, "Access Point {AccessPointName} failed validation and will not be imported", ap.Name);
                // A record that fails validation is logged and skipped, and the loop goes on. Any
                // other exception ends the import, and nothing has been written by this method at
                // that point.
                continue;
            }

            var apDataModel = ap.ToDataModel();
            SetCreationDetails(apDataModel);
            validatedAccessPoints.Add(apDataModel);
        }

        return await _accessPointDataProvider.ResolveConflictsForImportedAccessPoints(validatedAccessPoints, token);
    }

    public async Task<bool> Update(AccessPoint request, Guid? locationImageId, CancellationToken token = default)
    {
        request.Name = request.Name.Trim();
        await ValidateAccessPoint(request, locationImageId, token);
        using var context = _dbContextFactory.CreateContext();
        // A missing row is reported as DbUpdateConcurrencyException here, whereas GetById throws
        // KeyNotFoundException.
        var apFromDb = await context.Get<AccessPointDataModel>(request.Id) ?? throw new DbUpdateConcurrencyException($"AccessPoint with Id = {request.Id} not found.");
        var apDataModel = request.ToDataModel();
        // To avoid referential constraints in subsequent operations
        foreach (var bssIdInfo in apFromDb.BssIds)
        {
            bssIdInfo.AccessPointId = null;
        }
        // Copies the edited fields onto the tracked entity so the context records them as changes.
        // It also sets ModifiedBy on the incoming BSSIDs before any of them is added below.
        ModifyAccessPoint(apDataModel, apFromDb);
        // Only BSSIDs in the request are linked to the access point again. One that is left out
        // keeps the null AccessPointId set above.
        foreach (var bssIdToUpdate in apDataModel.BssIds)
        {
            var existing = apFromDb.BssIds.Find(bs => bs.Id == bssIdToUpdate.Id);
            if (existing is null)
            {
                // The lookup searches only this access point's stored BSSIDs. Any other BSSID in
                // the request goes to AddOrUpdate.
                context.AddOrUpdate(bssIdToUpdate);
            }
            else if (existing.IsReadOnly)
            {
                // A read-only BSSID can stay linked only if it is unchanged. The address is
                // compared with BssIdComparer and the SSID ignoring case, so "Office" and "office"
                // still match.
                var bssIdComparer = new BssIdComparer();
                if (!bssIdComparer.Equals(existing.BssId, bssIdToUpdate.BssId) || !existing.SsId.Equals(bssIdToUpdate.SsId, StringComparison.OrdinalIgnoreCase))
                {
                    // The throw happens before SaveChangesAsync, so none of this update is saved.
                    throw new InvalidOperationException($"ReadOnly BssId {existing.BssId}/{existing.SsId} cannot be updated.");
                }
                existing.AccessPointId = apDataModel.Id;
            }
            else
            {
                existing.BssId = bssIdToUpdate.BssId;
                existing.SsId = bssIdToUpdate.SsId;
                existing.AccessPointId = apDataModel.Id;
                existing.ModifiedBy = bssIdToUpdate.ModifiedBy;
            }
        }

        // Returns true when the save wrote at least one row. CleanupBssIds does not change this
        // count.
        var updatedRecordCount = await context.SaveChangesAsync(token);
        // Runs only after the save has stored the null AccessPointId of every BSSID that was not
        // linked again.
        await context.CleanupBssIds(token);
        return updatedRecordCount > 0;
    }

    public async Task<bool> Delete(Guid id, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        var accessPoint = await context.Get<AccessPointDataModel>(id);
        if (accessPoint is null)
        {
            // An unknown id gives false instead of an exception.
            return false;
        }

        context.Delete(accessPoint);

        var deletedRecordCount = await context.SaveChangesAsync(token);

        return deletedRecordCount > 0;
    }

    public async Task<IList<Guid>> BulkCreate(IList<AccessPointBulkModel> request, CancellationToken token = default)
    {
        // A request that already implements IReadOnlyCollection is used as it is. Otherwise it is
        // copied once, so it is enumerated only a single time.
        var reqAsList = request as IReadOnlyCollection<AccessPointBulkModel> ?? [.. request];

        // Distinct building|floor pairs, e.g., [BuildingA|floor1, BuildingA|floor2, BuildingB|floor1]
        var rBuildingsFloorPairs = request
            .Select(r => BuildFloorKey(r.BuildingName, r.FloorName))
            .Distinct()
            .ToList();

        var validatedAccessPoints = new List<AccessPointDataModel>();
        using var context = _dbContextFactory.CreateContext();

        // 1) Get Location by BuildingName|FloorName
        var locations = context.GetQuery<LocationDataModel>()
            .Where(b => rBuildingsFloorPairs.Contains((b.Building.Name + "|" + b.Name).ToLower()));

        // 2) Load relevant LocationImageSource for those Locations
        var locationImages = context.GetQuery<LocationImageSource>();

        // 3) Build dictionary: key = BuildingName|FloorName -> LocationImageSource
        var locImages = await locations
            .Join(locationImages, l => l.LocationImageId, lImage => lImage.Id, (loc, locImage) => new { loc, locImage })
            .ToDictionaryAsync(l => BuildFloorKey(l.loc.Building.Name, l.loc.Name), l => l.locImage, StringComparer.OrdinalIgnoreCase, token);

        // Each request gets its location image, or null when its building and floor key is not in
        // the dictionary.
        var reqWithLocImage = request
            .Select(req => new { Request = req, LocationImage = locImages.GetValueOrDefault(BuildFloorKey(req.BuildingName, req.FloorName)) })
            .ToList();

        // Validate that location images exist for all requested building + floor combinations
        var missing = reqWithLocImage
            .Where(r => r.LocationImage == null)
            .Select(a => BuildBuildingLocationPath(a.Request.BuildingName, a.Request.FloorName))
            .ToList();
        // One missing image fails the whole batch before any validation or write. It lists paths
        // such as "Main/Floor 1".
        if (missing.Count > 0)
        {
            var missingCsv = string.Join(", ", missing);
            throw new InvalidOperationException($"Following Locations Images for Locations [{missingCsv}] are missing.");
        }

        foreach (var acr in request)
        {
            // Every record is validated before any entity is added, so the first failure throws
            // and nothing from the batch is saved. The dictionary lookup cannot miss here because
            // of the check above.
            await ValidateAccessPoint(acr.AccessPointData, locImages[BuildFloorKey(acr.BuildingName, acr.FloorName)].Id, token);
        }

        var apsBulkDataModelWithPos = reqAsList.Select(r => r.ToAccessPointBulkDataModel()).ToList();

        // 5) Create AP + placement for each record
        foreach (var ap in apsBulkDataModelWithPos)
        {
            // Set common data
            SetCreationDetails(ap.AccessPointData);

            // Add placement
            ap.AccessPointData.AccessPointPlacementModels.Add(new AccessPointPlacementModel
            {
                AccessPointId = ap.AccessPointData.Id,
                DeviceType = SmartObjectType.AccessPoint,
                Position = new Point(ap.Position.X, ap.Position.Y, ap.Position.Z),
                FloorImageId = locImages[BuildFloorKey(ap.BuildingName, ap.FloorName)].Id,
                CreatedBy = ap.AccessPointData.CreatedBy,
                ModifiedBy = ap.AccessPointData.ModifiedBy,
                CreatedDate = ap.AccessPointData.CreatedDate,
            });

            // Add AP to data provider and list
            context.AddOrUpdate(ap.AccessPointData);
            // Each placement takes the model's Id as it is before saving, gets a NetTopologySuite
            // Point built from X, Y and Z, and uses the image found for its building and floor.
            validatedAccessPoints.Add(ap.AccessPointData);
        }

        // A single save writes the whole batch, so the access points and placements are stored
        // together or fail together.
        await context.SaveChangesAsync(token);

        // Return created AP Ids
        return validatedAccessPoints.Select(r => r.Id).ToList();
    }

    public async Task<List<AccessPoint>> GetByLocationImageId(Guid locationImageId, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // The filter keeps access points that have a placement on this image. The Include still
        // asks for all of their placements.
        return await context.GetQuery<AccessPointDataModel>()
            .Where(ap => ap.AccessPointPlacementModels.Any(p => p.FloorImageId == locationImageId))
            .AsSplitQuery()
            .Include(ap => ap.AccessPointPlacementModels)
            .Select(dm => dm.ToAccessPoint())
            .ToListAsync(token);
    }

    public async Task<List<BssIdInfo>> GetAllBssIds(CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();

        var allBssIds = new List<BssIdInfo>();

        var bssIds = await context.GetQuery<BssIdDataModel>().ToListAsync(token);
        // The set holds the local BSSIDs in display form, so they can be compared with the
        // warehouse entries.
        var bssIdsMap = bssIds.Select(x => x.BssId.ConvertToDisplayString()).ToHashSet();

        var warehouseBssIdsData = await _bssIdDataProvider.GetAllDataWarehouseBssIds(token);

        var warehouseBssIds = warehouseBssIdsData
            .Select(bssid => bssid.ToBssIdInfoModel())
            .ToList();

        allBssIds.AddRange(bssIds.Select(b => b.ToBssIdInfoModel()));
        // Any warehouse entry whose BssId matches a local one, ignoring case, is dropped, so the
        // local record wins. Duplicates inside the warehouse data are not removed.
        allBssIds.AddRange(warehouseBssIds.Where(b => !bssIdsMap.Contains(b.BssId, StringComparer.OrdinalIgnoreCase)));
        return allBssIds;
    }

    public async Task<BssIdUniqueInfo> IsBssIdValueUnique(string bssId, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // A BSSID that cannot be converted to bytes is rejected with ArgumentException before any
        // query runs.
        var bssIdBytes = MacAddressValidator.ConvertToBytes(bssId) ?? throw new ArgumentException("Invalid BSSID format.", nameof(bssId));

        // The match is on the stored byte form. SingleOrDefaultAsync throws if more than one row
        // holds the same bytes.
        var conflict = await context
            .GetQuery<BssIdDataModel>()
            .SingleOrDefaultAsync(e => e.BssId == bssIdBytes, token);

        if (conflict is null)
        {
            // Without a conflict, only RequestedBssId is set, so AccessPointName,
            // LocationImageName and Conflict stay null.
            return new BssIdUniqueInfo { RequestedBssId = bssId };
        }

        // Follows placement, then access point, then image to name the holder. The image's
        // DisplayName is preferred over its Name. The query gives null when the holder has no
        // placement and throws when it has several.
        var target = await context.GetQuery<AccessPointPlacementModel>()
            .Where(placement => placement.AccessPointId == conflict.AccessPointId)
            .Join(
                context.GetQuery<AccessPointDataModel>(),
                placement => placement.AccessPointId,
                ap => ap.Id,
                (placement, ap) => new { placement, ap })
            .Join(
                context.GetQuery<LocationImageSource>(),
                h => h.placement.FloorImageId,
                img => img.Id,
                (h, img) => new
                {
                    LocationSourceName = img.DisplayName ?? img.Name,
                    AccessPointName = h.ap.Name
                })
            .SingleOrDefaultAsync(token);

        // Conflict is filled even when no placement name was found.
        return new BssIdUniqueInfo
        {
            RequestedBssId = bssId,
            AccessPointName = target?.AccessPointName,
            LocationImageName = target?.LocationSourceName,
            Conflict = conflict.ToBssIdInfoModel()
        };
    }

    private async Task ValidateAccessPoint(AccessPoint accessPoint, Guid? locationImageId, CancellationToken token = default)
    {
        var validationModel = new AccessPointValidationModel(accessPoint, locationImageId);
        // ValidateAndThrowAsync throws ValidationException on failure, which ImportBulk catches
        // for each record. Create, Update and BulkCreate let it propagate.
        await _validator.ValidateAndThrowAsync(validationModel, token);
    }

    /// <summary>
    /// Stamps the access point and its BSSIDs with one shared UTC timestamp. Placements are not
    /// stamped here.
    /// </summary>
    private static void SetCreationDetails(AccessPointDataModel value)
    {
        var utcNow = DateTime.UtcNow;

        // After these two assignments, ModifiedBy and CreatedBy both hold the incoming CreatedBy
        // value.
        value.ModifiedBy = value.CreatedBy;
        value.CreatedBy = value.ModifiedBy;
        value.CreatedDate = utcNow;
        foreach (var bssIdInfo in value.BssIds)
        {
            // Each BSSID takes the access point's CreatedBy for both of its audit user fields.
            bssIdInfo.ModifiedBy = value.CreatedBy;
            bssIdInfo.CreatedBy = value.ModifiedBy;
            bssIdInfo.CreatedDate = utcNow;
        }
    }

    private static void ModifyAccessPoint(AccessPointDataModel newAp, AccessPointDataModel apFromDb)
    {
        // The comparison is ordinal, so a change of case alone, such as "AP-1" to "ap-1", counts
        // as a rename.
        var isNamedModified = !string.Equals(apFromDb.Name, newAp.Name, StringComparison.Ordinal);

        apFromDb.Name = newAp.Name;
        apFromDb.Manufacturer = newAp.Manufacturer;
        apFromDb.Model = newAp.Model;
        apFromDb.ModifiedBy = newAp.ModifiedBy;

        // When the AP name changes from server's initial name (set from the controller), mark the AP name as user-modified to prevent the controller's name to override it
        if (apFromDb.BaseMacAddress is not null && isNamedModified)
        {
            // This flag is only ever set to true here, never cleared. It applies only to access
            // points that have a BaseMacAddress.
            apFromDb.NameModifiedByUser = true;
        }

        foreach (var placement in newAp.AccessPointPlacementModels)
        {
            placement.ModifiedBy = newAp.ModifiedBy;
        }

        foreach (var bssIdToUpdate in newAp.BssIds)
        {
            bssIdToUpdate.ModifiedBy = newAp.ModifiedBy;
            // An empty Id marks a BSSID that is not stored yet, so it also gets the access point's
            // CreatedBy.
            if (bssIdToUpdate.Id == Guid.Empty)
            {
                bssIdToUpdate.CreatedBy = newAp.CreatedBy;
            }
        }
    }

    /// <summary>
    /// Slash form used only in the missing-location error message, so it stays separate from the
    /// lowercased key.
    /// </summary>
    private static string BuildBuildingLocationPath(string building, string floor) => $"{building}/{floor}";

    /// <summary>
    /// Builds a case-insensitive key for locating a floor under a building.
    /// </summary>
    private static string BuildFloorKey(string building, string floor) => $"{building}|{floor}".ToLowerInvariant();

}
