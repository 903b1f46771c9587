/*
 * Serves the HTTP endpoints for smart object placements: creating, updating, bulk-updating,
 * deleting and reading them, and listing them by floor image or by location. Each action takes its
 * input from the route and body and passes it to the placement repository, then turns the
 * repository result into a status code. Before anything is written, the caller's user id is
 * stamped onto the placements. Most actions wrap their work in a TraceBegin/TraceEnd pair. The
 * location query also reads the location repository and converts each placement's plan coordinates
 * into a geographic point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Database.Access.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.Service.LocationManager.Api.Extensions;
using Dratavo.DorriRo.Service.LocationManager.Api.Models;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Controllers
{
    /// <summary>
    /// Callers must be authenticated and must also pass the LicenseAuthorize check with SingleSite
    /// status before any action runs.
    /// </summary>
    [Authorize]
    [Route("smartobjectplacement")]
    [LicenseAuthorize(LicenseStatus.SingleSite)]
    public sealed class SmartObjectPlacementController : BaseController
    {
        /// <summary>
        /// A single static logger is shared by every instance of the controller.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SmartObjectPlacementController));
        private readonly ISmartObjectPlacementRepository _smartObjectPlacementRepository;
        private readonly ILocationRepository _locationRepository;

        /// <summary>
        /// Both repositories are required, and a null one throws at construction, so the actions
        /// use the fields without checking them.
        /// </summary>
        public SmartObjectPlacementController(
            ISmartObjectPlacementRepository smartObjectPlacementRepository,
            ILocationRepository locationRepository)
        {
            ArgumentNullException.ThrowIfNull(smartObjectPlacementRepository, nameof(smartObjectPlacementRepository));
            ArgumentNullException.ThrowIfNull(locationRepository, nameof(locationRepository));
            _smartObjectPlacementRepository = smartObjectPlacementRepository;
            _locationRepository = locationRepository;
        }

        [HttpPost]
        [Route("")]
        [ProducesResponseType(statusCode: StatusCodes.Status201Created)]
        [ProducesResponseType(statusCode: StatusCodes.Status400BadRequest)]
        [ProducesResponseType(statusCode: StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<Guid>> Create(
            [FromBody] SmartObjectPlacementModel smartObjectPlacement,
            CancellationToken cancellationToken)
        {
            // A body that binds to null gets a 400 with a message key. This return comes before
            // TraceBegin, so there is no trace pair to close.
            if (smartObjectPlacement == null)
            {
                Log.Error("Smart Object Placement is null and can't be created");
                return ControllerExceptionsTranslator.StatusCodeResult(
                    HttpStatusCode.BadRequest, "NullSmartObjectPlacementIsNotCreated", null);
            }

            // TraceEnd sits in the finally block, so the trace is closed whether the action
            // returns normally or the repository throws.
            Log.TraceBegin();
            try
            {
                // Any CreatedBy or ModifiedBy values sent by the client are replaced with the
                // current caller before the placement is persisted.
                SetModifiedAndCreatedTo(smartObjectPlacement);
                var smartObjectPlacementId =
                    await _smartObjectPlacementRepository.Create(smartObjectPlacement, cancellationToken);
                Log.DebugFormat("Smart Object Placement is created (id = {0})", smartObjectPlacementId);
                // Returns 201 with the new id both as the location string and as the response
                // body.
                return Created(smartObjectPlacementId.ToString(), smartObjectPlacementId);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        [HttpPut]
        [Route("{smartObjectPlacementId}")]
        [ProducesResponseType(statusCode: StatusCodes.Status200OK)]
        [ProducesResponseType(statusCode: StatusCodes.Status400BadRequest)]
        [ProducesResponseType(statusCode: StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Update(
            [FromRoute] Guid smartObjectPlacementId,
            [FromBody] SmartObjectPlacementModel smartObjectPlacement,
            CancellationToken cancellationToken)
        {
            if (smartObjectPlacement == null)
            {
                Log.Error("Smart Object Placement is null and can't be updated.");
                return ControllerExceptionsTranslator.StatusCodeResult(
                    HttpStatusCode.BadRequest, "NullSmartObjectPlacementIsNotUpdated", null);
            }

            Log.TraceBegin();
            try
            {
                // The route id replaces whatever Id the body carried, so the URL decides which
                // placement is updated.
                smartObjectPlacement.Id = smartObjectPlacementId;
                // The same helper as Create is used, so CreatedBy is also set to the current
                // caller here.
                SetModifiedAndCreatedTo(smartObjectPlacement);
                await _smartObjectPlacementRepository.Update(smartObjectPlacement, cancellationToken);
                Log.DebugFormat("Smart Object Placement {0} is updated", smartObjectPlacement.Id);
                // Success is a bare 200 with no body.
                return Ok();
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        [HttpPut]
        [Route("bulkUpdate/{floorPlanId}")]
        [ProducesResponseType(statusCode: StatusCodes.Status200OK)]
        [ProducesResponseType(statusCode: StatusCodes.Status400BadRequest)]
        [ProducesResponseType(statusCode: StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<IList<Guid>>> BulkUpdate(
            [FromRoute] Guid floorPlanId,
            [FromBody] List<SmartObjectBulkUpdateDetails> smartObjectPlacements,
            CancellationToken cancellationToken)
        {
            // Only a null list is rejected. An empty list passes the checks and goes to the
            // repository with nothing in it.
            if (smartObjectPlacements == null)
            {
                Log.Error("Smart Object Placements are null and can't be updated.");
                return ControllerExceptionsTranslator.StatusCodeResult(
                    HttpStatusCode.BadRequest, "NullSmartObjectPlacementsAreNotUpdated", null);
            }

            Log.TraceBegin();
            // Each incoming detail becomes a model that carries an Operation and a Placement, and
            // the loop below reads both.
            var smartObjectBulkUpdateModels = smartObjectPlacements
                .Select(c => c.ToSmartObjectBulkUpdateModel()).ToList();
            try
            {
                // Every item is checked before the repository call, so one mismatch stops the
                // whole batch and nothing is sent for storage.
                foreach (var item in smartObjectBulkUpdateModels)
                {
                    // Each placement must belong to the floor plan named in the route. For
                    // example, route id A with an item whose FloorImageId is B returns 400 naming
                    // that item's Id.
                    if (!floorPlanId.Equals(item.Placement.FloorImageId))
                    {
                        return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest,
                            $"FloorPlanId MisMatch for Smart Object Placement: {item.Placement.Id}", null);
                    }

                    // Only AddNew and Update items are stamped with the caller. Items with any
                    // other operation reach the repository unchanged.
                    switch (item.Operation)
                    {
                        case DbOperationType.AddNew:
                        case DbOperationType.Update:
                            SetModifiedAndCreatedTo(item.Placement);
                            break;
                    }
                }

                // The repository gets the floor plan id and the whole list in one call, and the
                // ids it returns become the 200 response body.
                var updatedSmartObjectPlacements =
                    await _smartObjectPlacementRepository.BulkUpdate(floorPlanId, smartObjectBulkUpdateModels,
                        cancellationToken);
                Log.Debug("Smart Object Placements have been updated.");
                return Ok(updatedSmartObjectPlacements);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        [HttpDelete]
        [Route("{smartObjectPlacementId}")]
        [ProducesResponseType(statusCode: StatusCodes.Status204NoContent)]
        [ProducesResponseType(statusCode: StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Delete(
            [FromRoute] Guid smartObjectPlacementId,
            CancellationToken cancellationToken)
        {
            Log.TraceBegin();
            try
            {
                // The repository reports success as a bool. True gives 204, while false gives 422
                // without separating "not found" from "could not delete".
                if (await _smartObjectPlacementRepository.Delete(smartObjectPlacementId, cancellationToken))
                {
                    Log.DebugFormat("Smart Object Placement {0} is deleted", smartObjectPlacementId);
                    return new NoContentResult();
                }

                Log.DebugFormat("Smart Object Placement {0} can't be deleted", smartObjectPlacementId);
                return new UnprocessableEntityResult();
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        [HttpGet]
        [Route("{smartObjectPlacementId}")]
        [ProducesResponseType(statusCode: StatusCodes.Status200OK)]
        [ProducesResponseType(statusCode: StatusCodes.Status404NotFound)]
        [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Get(
            [FromRoute] Guid smartObjectPlacementId,
            CancellationToken cancellationToken)
        {
            Log.TraceBegin();
            try
            {
                var smartObjectPlacement =
                    await _smartObjectPlacementRepository.GetById(smartObjectPlacementId, cancellationToken);
                // A missing placement gives 404. This is the only action here that answers an
                // unknown id with 404.
                if (smartObjectPlacement == null)
                {
                    Log.DebugFormat("Smart Object Placement {0} not found", smartObjectPlacementId);
                    return NotFound();
                }

                Log.DebugFormat("Retrieved Smart Object Placement {0}", smartObjectPlacementId);
                return Ok(smartObjectPlacement);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        [HttpGet]
        [Route("getAllWithFloorImageId/{floorImageId}")]
        [ProducesResponseType(statusCode: StatusCodes.Status200OK)]
        [ProducesResponseType(statusCode: StatusCodes.Status204NoContent)]
        [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<IList<SmartObjectPlacementModel>>> GetAllWithFloorImageId(
            [FromRoute] Guid floorImageId,
            CancellationToken cancellationToken)
        {
            Log.TraceBegin();
            try
            {
                var retrievedSmartObjectPlacements =
                    await _smartObjectPlacementRepository.GetSmartObjectPlacementsByFloorImageId(floorImageId,
                        cancellationToken);
                // IsNullOrEmpty treats a null result and an empty list the same way, and both give
                // 204 instead of an empty 200 array.
                if (retrievedSmartObjectPlacements.IsNullOrEmpty())
                {
                    Log.Debug("No Smart Object Placements are found");
                    return new NoContentResult();
                }

                Log.Debug("Retrieved all Smart Object Placements");
                return Ok(retrievedSmartObjectPlacements);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        [HttpGet]
        [Route("getAllByLocationId/{locationId}")]
        [ProducesResponseType(statusCode: StatusCodes.Status200OK)]
        [ProducesResponseType(statusCode: StatusCodes.Status204NoContent)]
        [ProducesResponseType(statusCode: StatusCodes.Status404NotFound)]
        [ProducesResponseType(statusCode: StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<IList<LocationSmartObjectPlacementModel>>> GetAllByLocationId(
            [FromRoute] Guid locationId,
            CancellationToken cancellationToken)
        {
            Log.TraceBegin();
            try
            {
                // The location is read as a Floor. An unknown id returns 404 before any placement
                // query runs.
                Floor location = await _locationRepository.Get(locationId, cancellationToken);
                if (location == null)
                {
                    Log.DebugFormat("Location {0} is not found", locationId);
                    return NotFound();
                }
                // A location's placements are the ones stored against its LocationImageId.
                var retrievedSmartObjectPlacements = await _smartObjectPlacementRepository.GetSmartObjectPlacementsByFloorImageId(location.LocationImageId, cancellationToken);
                if (retrievedSmartObjectPlacements.IsNullOrEmpty())
                {
                    Log.DebugFormat("No Smart Object Placements are found for location ID: {0}", locationId);
                    return new NoContentResult();
                }

                // The converter is calibrated from two reference pairs, each matching a geographic
                // point to a plan geometry point. The final true argument is passed as given.
                var converter = new GeoCoordinateConverter((location.GeoLocationPoint1.X, location.GeoLocationPoint1.Y),
                    (location.GeoLocationPoint2.X, location.GeoLocationPoint2.Y),
                    (location.GeometryPoint1.X, location.GeometryPoint1.Y),
                    (location.GeometryPoint2.X, location.GeometryPoint2.Y), true);
                // ToList runs the projection right away, so every conversion happens inside the
                // try block before the response is built.
                var locationSmartObjectPlacements = retrievedSmartObjectPlacements.Select(objectPlacement =>
                {
                    // Each result model is built from the stored placement, and the geographic
                    // point is added to it.
                    var locationSmartObjectPlacementModel = new LocationSmartObjectPlacementModel(objectPlacement);
                    // The plan X and Y are cast to float before conversion, and the converter
                    // returns the pair as latitude and then longitude.
                    var ( latitude,  longitude) = converter.ToGeoLocation(((float)objectPlacement.Position.Coordinate.X, (float)objectPlacement.Position.Coordinate.Y));
                    // The NetTopologySuite Point constructor takes x then y, so longitude goes
                    // first and latitude second.
                    locationSmartObjectPlacementModel.GeoLocation = new NetTopologySuite.Geometries.Point(longitude, latitude);
                    return locationSmartObjectPlacementModel;
                }).ToList();
                Log.DebugFormat("Retrieved all Smart Object Placements for location ID: {0}", locationId);
                return Ok(locationSmartObjectPlacements);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// CreatedBy is copied from ModifiedBy, so after this call both fields always hold the same
        /// current-user id.
        /// </summary>
        private void SetModifiedAndCreatedTo(SmartObjectPlacementModel smartObjectPlacement)
        {
            smartObjectPlacement.ModifiedBy = CurrentUserId();
            smartObjectPlacement.CreatedBy = smartObjectPlacement.ModifiedBy;
        }
    }
}
