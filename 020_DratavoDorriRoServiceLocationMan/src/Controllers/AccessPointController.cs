namespace Dratavo.DorriRo.Service.LocationManager.Api.Controllers;

using System.Collections.Generic;
using System.Net;
using System;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.Service.LocationManager.Api.Models;

/// <summary>
/// API for AccessPoint
/// </summary>
[Authorize]
[Route("accesspoint")]
[LicenseAuthorize(LicenseStatus.XcsSite)]
public sealed class AccessPointController : BaseController
{
    /// <summary>
    /// REST endpoints for access points: create, bulk create, update, delete, get, bulk validation,
    /// listing by location and BssId lookups. Callers must be authorized and hold the XcsSite
    /// license.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(AccessPointController));
    private readonly IAccessPointRepository accessPointRepository;
    private readonly ILocationRepository locationRepository;
    private readonly IValidator<BulkAccessPointValidationModel> validator;

    /// <summary>
    /// All three dependencies are required. A null one throws at construction, so the action
    /// methods never check them again.
    /// </summary>
    public AccessPointController(IAccessPointRepository apRepo, ILocationRepository locationRepository, IValidator<BulkAccessPointValidationModel> bulkApValidator)
    {
        this.accessPointRepository = apRepo ?? throw new ArgumentNullException(nameof(apRepo), "Type IAccessPointRepository can't be resolved.");

        this.locationRepository = locationRepository ?? throw new ArgumentNullException(nameof(locationRepository), "Type ILocationRepository can't be resolved.");

        this.validator = bulkApValidator ?? throw new ArgumentNullException(nameof(bulkApValidator), "Type IValidator can't be resolved.");
    }

    /// <summary>
    /// Create a new AccessPoint
    /// </summary>
    /// <param name="accessPointRequest">
    /// Access point request object that contains the
    /// information about the properties of the Access Point
    /// </param>
    /// <returns>
    /// Successful task that returns the ID of the newly created <see cref="AccessPoint"/>.
    /// </returns>
    [HttpPost]
    [Route("")]
    [ProducesResponseType(StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<Guid>> Create([FromBody] AccessPointRequest accessPointRequest, CancellationToken cancellationToken)
    {
        // A null body returns 400 before any tracing starts, so this path has no
        // TraceBegin/TraceEnd pair.
        if (accessPointRequest == null)
        {
            Logger.Error("Access point is null and can't be created");
            return ControllerExceptionsTranslator.StatusCodeResult(
                HttpStatusCode.BadRequest,
                "NullAccessPointAccessPointIsNotCreated");
        }

        Logger.TraceBegin();

        // The image id is read before SetBaseModelProperties runs and is passed to the repository
        // next to the request.
        var locationImageId = accessPointRequest.LocationImageId;

        try
        {
            // Stamps the current user on the access point and its BssIds before it is persisted.
            SetBaseModelProperties(accessPointRequest);

            var newId = await this.accessPointRepository.Create(accessPointRequest, locationImageId, cancellationToken);
            Logger.DebugFormat("Access Point is created (id = {0})", newId);
            // The new id serves as both the Location value and the response body.
            return Created(newId.ToString(), newId);
        }
        finally
        {
            Logger.TraceEnd();
        }
    }

    /// <summary>
    /// Performs a bulk creation of multiple Access Points in a single operation.
    /// This API is called during each batch import, and the concurrency is managed using locks.
    /// </summary>
    /// <param name="requests">A collection of Access Point creation data.</param>
    /// <param name="cancellationToken">The cancellation token to observe for cancellation requests.</param>
    /// <returns>
    /// A representation of the result of the action.
    /// It can return created Access Point ids for 201 Created responses and error details for other scenarios.
    /// </returns>
    [HttpPost]
    [Route("bulkcreate")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<IList<Guid>>> BulkCreate([FromBody] List<AccessPointBulkModel> requests, CancellationToken cancellationToken)
    {
        // An empty list gets the same 400 response as a missing list.
        if (requests == null || requests.Count == 0)
        {
            Logger.Error("Failed to process request: The Access Points list is null or empty.");
            return ControllerExceptionsTranslator.StatusCodeResult(
                HttpStatusCode.BadRequest,
                "NullOrNoAccessPointsBulkData");
        }

        Logger.TraceBegin();

        try
        {
            // Every row gets its audit fields stamped before the repository is called once for the
            // whole batch.
            foreach (var ap in requests)
            {
                // A row whose AccessPointData is null throws here. This is not caught by the
                // InvalidOperationException handler below.
                SetBaseModelProperties(ap.AccessPointData);
            }

            var result = await this.accessPointRepository.BulkCreate(requests, cancellationToken);
            return Ok(result);
        }
        catch (InvalidOperationException ex)
        {
            Logger.Debug("Invalid or Non-Existing Floor names or Building names provided.", ex);
            return BadRequest();
        }
        finally
        {
            Logger.TraceEnd();
        }
    }

    /// <summary>
    /// Update the existing AccessPoint
    /// </summary>
    /// <param name="accessPointId"> The AccessPoint id </param>
    /// <param name="accessPointRequest">
    /// Access point request object that contains the
    /// information about the properties of the Access Point
    /// </param>
    /// <returns>
    /// Successful task with no results
    /// </returns>
    [HttpPut]
    [Route("{accessPointId}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult> Update([FromRoute] Guid accessPointId, [FromBody] AccessPointRequest accessPointRequest, CancellationToken cancellationToken)
    {
        if (accessPointRequest == null)
        {
            Logger.Error("Access Point is null and can't be updated.");
            return ControllerExceptionsTranslator.StatusCodeResult(
                HttpStatusCode.BadRequest,
                "NullAccessPointIsNotUpdated");
        }

        // Tracing begins only after the null check, so the early 400 return skips TraceEnd.
        var locationImageId = accessPointRequest.LocationImageId;

        Logger.TraceBegin();

        try
        {
            // The route id always overwrites any id sent in the body.
            accessPointRequest.Id = accessPointId;
            SetBaseModelProperties(accessPointRequest);

            await this.accessPointRepository.Update(accessPointRequest, locationImageId, cancellationToken);
            Logger.DebugFormat("Access Point {0} is updated", accessPointId);
            return Ok();
        }
        catch (DbUpdateConcurrencyException)
        {
            Logger.DebugFormat("Access Point {0} not found ", accessPointId);
            return NotFound();
        }
        finally
        {
            Logger.TraceEnd();
        }
    }

    /// <summary>
    /// Delete AccessPoint
    /// </summary>
    /// <param name="accessPointId">AccessPoint Id</param>
    /// <returns>
    /// A representation of the result of the action:
    /// - 204 No Content response.
    /// - 422 Unprocessable Entity
    /// - 500 Internal Server Error when something went wrong with the request
    /// </returns>
    [HttpDelete]
    [Route("{accessPointId}")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult> Delete([FromRoute] Guid accessPointId, CancellationToken cancellationToken)
    {
        Logger.TraceBegin();
        try
        {
            // A false result means the repository did not delete the access point. The caller gets
            // 422, not 404.
            if (await this.accessPointRepository.Delete(accessPointId, cancellationToken))
            {
                Logger.DebugFormat("Access Point {0} is deleted", accessPointId);
                return new NoContentResult();
            }

            Logger.DebugFormat("Access Point {0} can't be deleted", accessPointId);
            return new UnprocessableEntityResult();
        }
        finally
        {
            Logger.TraceEnd();
        }
    }

    /// <summary>
    /// Retrieve an AccessPoint
    /// </summary>
    /// <param name="accessPointId">AccessPoint Id</param>
    /// <returns>The access point associated with the specified id</returns>
    [HttpGet]
    [Route("{accessPointId}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<AccessPoint>> Get([FromRoute] Guid accessPointId, CancellationToken cancellationToken)
    {
        Logger.TraceBegin();
        try
        {
            var accessPoint = await accessPointRepository.GetById(accessPointId, cancellationToken);
            // Not found can show up either as a null result or as a KeyNotFoundException. Both
            // become 404.
            if (accessPoint == null)
            {
                Logger.DebugFormat("Access Point {0} not found", accessPointId);
                return NotFound();
            }

            Logger.DebugFormat("Retrieved Access Point {0}", accessPointId);
            return Ok(accessPoint);
        }
        catch (KeyNotFoundException)
        {
            Logger.DebugFormat("Access Point {0} not found", accessPointId);
            return NotFound();
        }
        finally
        {
            Logger.TraceEnd();
        }
    }

    /// <summary>
    /// Validate the validity of bulk Access Point files
    /// </summary>
    /// <param name="bulkAps">A collection of bulk Access Points data</param>
    /// <param name="cancellationToken">The cancellation token to observe when performing operations</param>
    /// <returns>Validation results of each row in bulk Access Points . 200 OK if request succeeds. 500 if something goes wrong with the request. 400 if request is bad</returns>
    [HttpPost]
    [Route("bulk/validate")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult> BulkValidate([FromBody] BulkAccessPointValidationModel bulkAps, CancellationToken cancellationToken)
    {
        // A missing model, missing rows or zero rows all give 400 before the validator runs.
        if (bulkAps == null || bulkAps.Rows == null || bulkAps.Rows.Count == 0)
        {
            Logger.Error("No Access Points to validate");
            return ControllerExceptionsTranslator.StatusCodeResult(
                HttpStatusCode.BadRequest,
                "ds_bulk_accesspoints_create_null");
        }

        Logger.TraceBegin();
        try
        {
            // Returns the validator's result as it is, with 200, whether the rows pass or fail
            // validation.
            var result = await this.validator.ValidateAsync(bulkAps, cancellationToken);
            Logger.Debug("Bulk Access Points are validated");
            return Ok(result);
        }
        finally
        {
            Logger.TraceEnd();
        }
    }

    /// <summary>
    /// Get all the access points associated with the specified location
    /// </summary>
    /// <param name="locationId">location id</param>
    /// <returns>The list of access points associated with the location</returns>
    [HttpGet]
    [Route("getByLocationId/{locationId}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<IList<AccessPoint>>> GetByLocationId([FromRoute] Guid locationId, CancellationToken cancellationToken)
    {
        Logger.TraceBegin();
        try
        {
            // The location id is resolved to its floor first. Access points are then looked up by
            // the floor's LocationImageId, not by the location id.
            var floor = await locationRepository.Get(locationId, cancellationToken);
            if (floor == null)
            {
                Logger.DebugFormat("Location {0} is not found", locationId);
                return NotFound();
            }

            var accessPoints = await accessPointRepository.GetByLocationImageId(floor.LocationImageId, cancellationToken);
            // A null or empty list gives 204. A missing location gives 404.
            if (accessPoints.IsNullOrEmpty())
            {
                Logger.DebugFormat("No Access Points are found for location Id: {0}", locationId);
                return new NoContentResult();
            }

            Logger.DebugFormat("Retrieved all Access Point for location Id: {0}", locationId);
            return Ok(accessPoints);
        }
        finally
        {
            Logger.TraceEnd();
        }
    }

    /// <summary>
    /// Retrieve all the BssId for Ap's
    /// </summary>
    /// <returns>The BssId matching pattern</returns>
    [HttpGet]
    [Route("getAllBssIds")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<List<BssIdInfo>>> GetAllBssIds(CancellationToken cancellationToken)
    {
        Logger.TraceBegin();
        try
        {
            var bssIds = await accessPointRepository.GetAllBssIds(cancellationToken);
            Logger.DebugFormat("Retrieved BssIds");
            return Ok(bssIds);
        }
        finally
        {
            Logger.TraceEnd();
        }
    }

    /// <summary>
    /// Validate the bssId unique
    /// </summary>
    /// <param name="bssId">bssId associated with Ap</param>
    /// <returns>Information on whether the bssId is unique</returns>
    [HttpGet("bssid/unique")]
    [ProducesResponseType(typeof(BssIdUniqueInfo), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<BssIdUniqueInfo>> IsBssIdUnique(string bssId, CancellationToken cancellationToken)
    {
        Logger.TraceBegin();
        try
        {
            // A null, empty or whitespace-only bssId gives 400 before the repository is called.
            if (string.IsNullOrWhiteSpace(bssId))
            {
                Logger.Error("BssId can't be empty");
                return ControllerExceptionsTranslator.StatusCodeResult(
                    HttpStatusCode.BadRequest,
                    "NullBssIdCheckFailed");
            }

            var result = await accessPointRepository.IsBssIdValueUnique(bssId, cancellationToken);
            Logger.DebugFormat("BssId unique check completed.");
            return Ok(result);
        }
        catch (ArgumentException)
        {
            Logger.Error("Invalid BssId Format.");
            return ControllerExceptionsTranslator.StatusCodeResult(
                HttpStatusCode.BadRequest,
                "InvalidBssIdFormat");
        }
        finally
        {
            Logger.TraceEnd();
        }
    }

    /// <summary>
    /// On every call, including updates, CreatedBy is set to the current user along with
    /// ModifiedBy. BssIds must not be null, or the loop throws.
    /// </summary>
    private void SetBaseModelProperties(AccessPoint accessPoint)
    {
        accessPoint.ModifiedBy = CurrentUserId();
        accessPoint.CreatedBy = accessPoint.ModifiedBy;
        foreach (var bssId in accessPoint.BssIds)
        {
            // CurrentUserId is called again for each BssId. CreatedBy copies the access point's
            // ModifiedBy value.
            bssId.ModifiedBy = CurrentUserId();
            bssId.CreatedBy = accessPoint.ModifiedBy;
        }
    }
}
