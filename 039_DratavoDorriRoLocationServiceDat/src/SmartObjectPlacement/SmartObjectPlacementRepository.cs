/*
 * Stores smart object placements through EF Core contexts that each method creates and disposes
 * itself, so no tracked state is shared between calls. Create, Update and BulkUpdate validate
 * input before any database work. Update, Delete and BulkUpdate then call CleanupAccessPoints on
 * the same context after saving. The floor-image read marks access point placements as read only
 * when their access point has a BaseMacAddress. BulkUpdate applies a batch of create, update and
 * delete changes for one floor in a single SaveChangesAsync.
 */
using Microsoft.EntityFrameworkCore;

using FluentValidation;

using Dratavo.DorriRo.LocationService.Framework.Contracts.BusinessException;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.ErrorCodes;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using System.Net;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

namespace Dratavo.DorriRo.LocationService.Database.Access.SmartObjectPlacement;

/// <summary>
/// Repository class for managing smart object placements.
/// </summary>
internal sealed class SmartObjectPlacementRepository(IDbContextFactory dbContextFactory,
    IValidator<SmartObjectPlacementModel> validator) : ISmartObjectPlacementRepository
{
    private readonly IDbContextFactory _dbContextFactory = dbContextFactory ??
        throw new ArgumentNullException(nameof(dbContextFactory));
    /// <summary>
    /// Used by Create, Update and BulkUpdate only; Delete and the read methods do not validate.
    /// </summary>
    private readonly IValidator<SmartObjectPlacementModel> _validator = validator;

    /// <summary>
    /// Creates a new smart object placement.
    /// </summary>
    public async Task<Guid> Create(SmartObjectPlacementModel request, CancellationToken token = default)
    {
        // An invalid model throws here, before a context exists, so nothing is written.
        await _validator.ValidateAndThrowAsync(request, token);

        using var context = _dbContextFactory.CreateContext();

        // Set creation timestamp from the modification timestamp
        request.CreatedDate = request.ModifiedDate;

        // Add or update the placement model
        context.AddOrUpdate(request);

        // Save changes
        await context.SaveChangesAsync(token);

        return request.Id;
    }

    /// <summary>
    /// Updates an existing smart object placement.
    /// </summary>
    public async Task<bool> Update(SmartObjectPlacementModel smartObjectPlacement, CancellationToken token = default)
    {
        await _validator.ValidateAndThrowAsync(smartObjectPlacement, token);

        using var context = _dbContextFactory.CreateContext();

        // A missing row raises DbUpdateConcurrencyException instead of returning false, unlike
        // Delete, which reports a missing id as false.
        var oldPlacement = await context.Get<SmartObjectPlacementModel>(smartObjectPlacement.Id) ??
            throw new DbUpdateConcurrencyException($"Smart Object Placement with Id = {smartObjectPlacement.Id} is not found");

        // Update modifiable properties
        oldPlacement.ModifyProperties(smartObjectPlacement);

        // Success means exactly one affected row. If merging changed nothing, EF sends no update,
        // the count is 0, the method returns false and cleanup is skipped.
        var isUpdated = await context.SaveChangesAsync(token) == 1;

        if (isUpdated)
        {
            // Runs only after a save that succeeded, and reuses the same context.
            await context.CleanupAccessPoints(token);
        }

        return isUpdated;
    }

    /// <summary>
    /// Deletes a smart object placement by its unique identifier.
    /// </summary>
    public async Task<bool> Delete(Guid id, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();

        // Retrieve the placement by Id
        var placement = await context.Get<SmartObjectPlacementModel>(id);

        if (placement is null)
        {
            // An unknown id is not an error for Delete.
            return false;
        }

        // Delete the placement
        context.Delete(placement);

        // The same one-row rule as Update decides whether cleanup runs.
        var isDeleted = await context.SaveChangesAsync(token) == 1;

        if (isDeleted)
        {
            await context.CleanupAccessPoints(token);
        }

        return isDeleted;
    }

    /// <summary>
    /// Retrieves all smart object placements associated with a specific floor image.
    /// </summary>
    public async Task<IList<SmartObjectPlacementModel>> GetSmartObjectPlacementsByFloorImageId(Guid floorImageId, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();

        var placements = await context.GetQuery<SmartObjectPlacementModel>()
            .Where(p => p.FloorImageId == floorImageId)
            .ToListAsync(token);

        // Get the list of access point ids that are read only to prevent deletion
        var accessPointIdsReadOnly = await context.GetQuery<AccessPointDataModel>()
            .Where(apd => apd.BaseMacAddress != null)
            .Select(apd => apd.Id)
            .ToListAsync(token);

        // Turning the list into a set makes each per-placement lookup below constant-time instead
        // of a scan.
        var accessPointIdsReadOnlyHashSet = new HashSet<Guid>(accessPointIdsReadOnly);

        // Example: an access point placement whose AccessPointId matches an AccessPointDataModel
        // with a non-null BaseMacAddress gets IsReadOnly true. Camera placements and other access
        // points get false.
        return [.. placements.Select(p =>
    {
        // Check if the placement is an AccessPointPlacementModel and if its AccessPointId is in the set:
        bool isReadOnly = p is AccessPointPlacementModel ap &&
                          accessPointIdsReadOnlyHashSet.Contains(ap.AccessPointId);

        // The with expression returns a copy of the same runtime type, so subtypes are kept while
        // only IsReadOnly changes.
        return p with { IsReadOnly = isReadOnly };
    })];
    }

    /// <summary>
    /// Retrieves a smart object placement by its unique identifier.
    /// </summary>
    public async Task<SmartObjectPlacementModel?> GetById(Guid id, CancellationToken token = default)
    {
        // IsReadOnly is not computed here, so it keeps whatever value the loaded entity has.
        using var context = _dbContextFactory.CreateContext();

        // Retrieve the placement by Id
        return await context.Get<SmartObjectPlacementModel>(id);
    }

    /// <summary>
    /// Performs a bulk update of smart object placements for a specific floor plan.
    /// </summary>
    public async Task<IEnumerable<Guid>> BulkUpdate(Guid floorPlanId, IEnumerable<SmartObjectPlacementBulkUpdateModel> smartObjectPlacements, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();

        var createdPlacements = new List<SmartObjectPlacementModel>();
        // Only placements already on this floor are loaded, keyed by Id. Update and Delete entries
        // whose Id belongs to another floor are treated as missing.
        var existingPlacements = await context.LoadEntities<SmartObjectPlacementModel, Dictionary<Guid, SmartObjectPlacementModel>>(
            async q => await q
                .Where(cp => cp.FloorImageId == floorPlanId)
                .ToDictionaryAsync(cp => cp.Id, cp => cp, token));

        foreach (var placementChange in smartObjectPlacements)
        {
            switch (placementChange.Operation)
            {
                case DbOperationType.Create:
                    // Each new placement is kept so that its Id can be returned once the batch is
                    // saved.
                    SmartObjectPlacementModel newPlacement = placementChange.Placement.CreateSmartObjectPlacement();
                    // Validation happens inside the loop. One invalid item throws before
                    // SaveChangesAsync, so no earlier change in the batch is saved either.
                    await _validator.ValidateAndThrowAsync(newPlacement, token);
                    createdPlacements.Add(newPlacement);
                    context.AddOrUpdate(newPlacement);
                    break;

                case DbOperationType.Update:
                    if (existingPlacements.TryGetValue(placementChange.Placement.Id, out var retrievedPlacement))
                    {
                        // The incoming placement is validated, not the merged result.
                        await _validator.ValidateAndThrowAsync(placementChange.Placement, token);
                        retrievedPlacement.ModifyProperties(placementChange.Placement);
                    }
                    else
                    {
                        // An unknown Id abandons the whole batch, because nothing has been saved
                        // yet.
                        throw new DbUpdateConcurrencyException($"Trying to update a non-existing Smart Object Placement with Id = {placementChange.Placement.Id} in the SmartObjectPlacement Table.");
                    }

                    break;

                case DbOperationType.Delete:
                    // An unknown Id on delete is silently skipped, unlike update.
                    if (existingPlacements.TryGetValue(placementChange.Placement.Id, out var retrievedPlacementToDelete))
                    {
                        context.Delete(retrievedPlacementToDelete);
                    }

                    break;

                default:
                    // Any other operation value is rejected as a bad request, which also discards
                    // the whole batch.
                    throw new BusinessLogicException(SmartObjectPlacementErrorCodes.WrongOperation, "Please Specify the Correct Operation Type", HttpStatusCode.BadRequest);
            }
        }

        // All changes go through one save. Its row count is not checked, unlike in Update and
        // Delete.
        await context.SaveChangesAsync(token);
        // Cleanup runs after every batch, including an empty one.
        await context.CleanupAccessPoints(token);

        // Only created ids are returned, in input order. The Select is deferred but reads ids
        // already set on the saved objects.
        return createdPlacements.Select(placement => placement.Id);
    }
}
