/*
 * Serves create, read, update and delete of GPS zones under the geofence route, for authenticated
 * callers with an active license. Create and Update read the raw request body through Deserialize
 * rather than model binding, stamp the current user id onto the zone, and pass it to the injected
 * repository. Get and GetAll wrap repository results with ReturnJsonResult, which serializes with
 * default options and not the web options used for reading. A body that cannot be read yields 400
 * before any trace logging starts; otherwise each action brackets its work with TraceBegin and
 * TraceEnd.
 */
using System.Net;
using log4net;
using System.Net.Http;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Core;
using System.Threading.Tasks;
using System.Threading;
using System;
using Dratavo.DorriRo.LocationService.Database.Access.GpsZones;
using Dratavo.DorriRo.LocationService.Framework.Contracts.GpsZones;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Controllers
{
    /// <summary>
    /// This class describes the controller handling CRUD operations with the geofence.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Mvc.Route("geofence")]
    [Dratavo.DorriRo.Framework.RestApi.Security.LicenseAuthorize(Dratavo.DorriRo.Framework.Security.LicenseStatus.Active)]
    public sealed class GeofenceController : BaseController
    {
        /// <summary>
        /// The repository holds all GPS zone data; the controller keeps no other per-instance
        /// state.
        /// </summary>
        private readonly IGpsZoneRepository _gpsZoneRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeofenceController"/> class.
        /// </summary>
        public GeofenceController(IGpsZoneRepository gpsZoneRepository)
        {
            // Throws ArgumentNullException at construction, so a missing registration fails when
            // the controller is created, not on a later call.
            ArgumentNullException.ThrowIfNull(gpsZoneRepository, nameof(gpsZoneRepository));
            _gpsZoneRepository = gpsZoneRepository;
        }

        /// <summary>
        /// Creates the GPS zone in the database.
        /// </summary>
        /// <returns>Returns the ID of the created GPS Zone.</returns>
        [HttpPost]
        [Route("")]
        [ProducesResponseType(StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<Guid>> Create(CancellationToken cancellationToken)
        {
            GpsZone gpsZone;
            try
            {
                // Reading happens before TraceBegin so a bad body can return early without an
                // unmatched trace entry.
                gpsZone = await Deserialize(Request, cancellationToken);
            }
            catch (Exception exception)
            {
                // Every exception from Deserialize lands here: a missing body, malformed JSON, a
                // literal null, and also cancellation. Each of them becomes 400 with a message
                // key.
                Log.Error("GPS Zone is null and can't be created", exception);
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, "ls_Geofence_Create_Invalid");
            }

            Log.TraceBegin();
            try
            {
                // The creator and modifier are both the current user, so any values sent in the
                // body for these fields are overwritten.
                gpsZone.ModifiedBy = CurrentUserId();
                gpsZone.CreatedBy = gpsZone.ModifiedBy;

                Guid id = await _gpsZoneRepository.Create(gpsZone, cancellationToken);
                Log.DebugFormat("GPS Zone ({Name}) is created (id = {Id})", gpsZone.Name, id);
                // Returns 201 with the new id as both the Location value and the body.
                return Created(id.ToString(), id);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// Updates the GPS zone in the database.
        /// </summary>
        /// <param name="gpsZoneId">The id of the GPS zone to update.</param>
        /// <returns>The response to the request.</returns>
        [HttpPut]
        [Route("{gpsZoneId}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Update([FromRoute] Guid gpsZoneId, CancellationToken cancellationToken)
        {
            GpsZone gpsZone;
            try
            {
                // Same body reading and 400 handling as Create.
                gpsZone = await Deserialize(Request, cancellationToken);
            }
            catch (Exception exception)
            {
                Log.Error("GPS Zone is null and can't be updated.", exception);
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, "ls_Geofence_Update_Invalid");
            }

            Log.TraceBegin();
            try
            {
                // The route id always replaces any id in the body, so the URL decides which zone
                // is updated.
                gpsZone.Id = gpsZoneId;
                // Only ModifiedBy is stamped here; CreatedBy keeps whatever the body supplied.
                gpsZone.ModifiedBy = CurrentUserId();

                await _gpsZoneRepository.Update(gpsZone, cancellationToken);
                Log.DebugFormat("GPS Zone {Id} is updated", gpsZone.Id);
                return Ok();
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// Deletes the GPS zone from the database.
        /// </summary>
        /// <param name="gpsZoneId">The id of the GPS zone to delete.</param>
        /// <returns>The response to the request.</returns>
        [HttpDelete]
        [Route("{gpsZoneId}")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Delete([FromRoute] Guid gpsZoneId, CancellationToken cancellationToken)
        {
            Log.TraceBegin();
            try
            {
                // The repository reports success as a bool. True gives 204, and false, for example
                // for an unknown id, gives 422 without an exception.
                if (await _gpsZoneRepository.Delete(gpsZoneId, cancellationToken))
                {
                    Log.DebugFormat("GPS Zone {Id} is deleted", gpsZoneId);
                    return new NoContentResult();
                }
                Log.DebugFormat("GPS Zone {Id} can't be deleted", gpsZoneId);
                return new UnprocessableEntityResult();
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// Gets the GPS Zone from the database.
        /// </summary>
        /// <param name="gpsZoneId">The id of the GPS zone to return.</param>
        /// <returns>The requested GPS zone.</returns>
        [HttpGet]
        [Route("{gpsZoneId}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Get(Guid gpsZoneId, CancellationToken cancellationToken)
        {
            Log.TraceBegin();
            try
            {
                GpsZone? gpsZone = await _gpsZoneRepository.GetById(gpsZoneId, cancellationToken);
                // A null result from GetById means no zone with that id, which becomes 404.
                if (gpsZone == null)
                {
                    Log.DebugFormat("GPS Zone {Id} not found", gpsZoneId);
                    return NotFound();
                }

                Log.DebugFormat("Retrieved GPS Zone {Id}", gpsZoneId);
                return ReturnJsonResult(gpsZone);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// Gets the collection of GPS Zones from the database.
        /// </summary>
        /// <returns>All GPS zones.</returns>
        [HttpGet]
        [Route("")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<IList<GpsZone>>> GetAll(CancellationToken cancellationToken)
        {
            Log.TraceBegin();
            try
            {
                IList<GpsZone> gpsZones = await _gpsZoneRepository.GetAll(cancellationToken);
                // Both a null list and an empty list give 204 with no body, never 200 with an
                // empty array.
                if (gpsZones.IsNullOrEmpty())
                {
                    Log.Debug("No GPS Zones are found");
                    return new NoContentResult();
                }
                Log.Debug("Retrieved all GPS Zones");
                return ReturnJsonResult(gpsZones);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// One logger shared by all instances, named after this controller type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(GeofenceController));

        /// <summary>
        /// Deserializes the GPS zone from the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">Token to cancel reading and deserializing the request.</param>
        /// <returns>The deserialized GPS zone.</returns>
        private static async Task<GpsZone> Deserialize(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A request without content throws, so callers turn it into 400 through their
            // catch-all.
            if (request.Content == null)
            {
                throw new InvalidOperationException("Request content cannot be null.");
            }
            // await using disposes the stream asynchronously once deserialization ends, including
            // when it throws.
            await using Stream jsonStream = await request.Content.ReadAsStreamAsync(cancellationToken);
            // A body that is the JSON literal null deserializes to null and is turned into an
            // exception here, so callers never get a null zone. Malformed JSON throws
            // JsonException from DeserializeAsync.
            GpsZone gpsZone = await JsonSerializer.DeserializeAsync<GpsZone>(jsonStream, _jsonSerializerOptions, cancellationToken)
                              ?? throw new InvalidOperationException("Deserialized GPS Zone is null.");

            return gpsZone;
        }

        /// <summary>
        /// Web defaults give camelCase names and case-insensitive property matching. IncludeFields
        /// also binds public fields. The static instance is reused for every request so its
        /// metadata cache is built once.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            IncludeFields = true
        };

        /// <summary>
        /// Returns an <see cref="ContentResult"/> that is used to return HTTP 200 responses.
        /// </summary>
        /// <param name="value">The value to serialize into JSON.</param>
        /// <returns>The newly created <see cref="ContentResult"/> instance.</returns>
        private static ContentResult ReturnJsonResult<T>(T value)
        {
            // Serializes with default options, so output names follow the declared member names
            // and public fields are not written, unlike the options used for reading.
            string serializedResult = JsonSerializer.Serialize(value);

            return new ContentResult
            {
                Content = serializedResult,
                ContentType = "application/json",
                StatusCode = StatusCodes.Status200OK,
            };
        }
    }
}
