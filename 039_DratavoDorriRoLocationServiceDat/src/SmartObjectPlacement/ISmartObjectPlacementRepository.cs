using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Database.Access.SmartObjectPlacement;

/// <summary>
/// Repository interface for managing smart object placements in a location service.
/// </summary>
public interface ISmartObjectPlacementRepository
{
    /// <summary>
    /// Creates a new smart object placement with the specified details.
    /// </summary>
    /// <param name="request">The smart object placement model containing the necessary information to create a placement.</param>
    /// <param name="token">The cancellation token to observe while waiting for the task to complete.</param>
    /// <returns>A task that represents the asynchronous operation, containing the unique identifier of the created smart object placement.</returns>
    Task<Guid> Create(SmartObjectPlacementModel request, CancellationToken token = default);

    /// <summary>
    /// Updates an existing smart object placement with the specified details.
    /// </summary>
    /// <param name="smartObjectPlacement">The updated smart object placement model containing the new details.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, with a boolean value indicating success or failure.</returns>
    Task<bool> Update(SmartObjectPlacementModel smartObjectPlacement, CancellationToken token = default);

    /// <summary>
    /// Deletes a placement with the specified ID.
    /// </summary>
    /// <param name="id">The ID of the smart object placement to delete.</param>
    /// <param name="token">A cancellation token.</param>
    /// <returns>Returns true if the placement is successfully deleted; otherwise, returns false.</returns>
    Task<bool> Delete(Guid id, CancellationToken token = default);

    /// <summary>
    /// Retrieves a list of smart object placements associated with a specific floor image ID.
    /// </summary>
    /// <param name="floorImageId">The unique identifier of the floor image.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A list of smart object placements associated with the specified floor image ID.</returns>
    Task<IList<SmartObjectPlacementModel>> GetSmartObjectPlacementsByFloorImageId(Guid floorImageId,
        CancellationToken token = default);

    /// <summary>
    /// Retrieves a smart object placement by its unique identifier.
    /// </summary>
    /// <param name="id">The unique identifier of the smart object placement.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>The smart object placement with the specified identifier, or null if not found.</returns>
    Task<SmartObjectPlacementModel> GetById(Guid id, CancellationToken token = default);

    /// <summary>
    /// Updates the position of smart object placements in a given floor plan.
    /// </summary>
    /// <param name="floorPlanId">The ID of the floor plan.</param>
    /// <param name="smartObjectPlacements">The collection of smart object placements to update.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, which returns a list of updated placement IDs.</returns>
    Task<IEnumerable<Guid>> BulkUpdate(Guid floorPlanId,
        IEnumerable<SmartObjectPlacementBulkUpdateModel> smartObjectPlacements, CancellationToken token = default);
}
