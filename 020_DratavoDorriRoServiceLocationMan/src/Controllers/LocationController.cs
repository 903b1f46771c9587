/*
 * Exposes authorized HTTP endpoints under "location" to create, bulk-create, update, delete and
 * read floors, each floor belonging to a building. Writes go through the location repository.
 * Before a floor is stored, its building position SRID and its creator and modifier fields are
 * filled in. After a single create or update, the location data adapter is asked to create access
 * points when the floor names a data provider. Reads join the floor rows with floor statistics and
 * with user names from the base controller to build FloorDetails. The summary endpoint groups flat
 * location rows into one entry per building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using NetTopologySuite.Geometries;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Database.Access.Statistics;
using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.Service.Contracts.Building;
using Dratavo.DorriRo.Service.Contracts.Location;
using Dratavo.DorriRo.Service.LocationManager.Api.Models;
using Dratavo.DorriRo.Service.UserInfo.Database.Interface;

using System.Net;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Controllers
{
    /// <summary>
    /// Floor / Location controller.
    /// </summary>
    [Authorize]
    [Route("location")]
    [LicenseAuthorize(LicenseStatus.Valid)]
    [HasAnyGeneralAccess("LsFloorsAccess")]
    public sealed class LocationController : UserInfoController<Floor>
    {
        /// <summary>
        /// Message keys passed to ControllerExceptionsTranslator.StatusCodeResult together with the
        /// status code when a request is rejected or nothing matches.
        /// </summary>
        private const string _locationCreateNull = "ls_Location_Create_Null";
        private const string _locationBulkCreateNull = "ls_Location_Create_Bulk_Null";
        private const string _locationUpdateNull = "ls_Location_Update_Null";
        private const string _locationDeleteIdsEmpty = "ls_Location_Delete_EmptyIds";
        private const string _locationDeleteNotFound = "ls_Location_Delete_NotFound";
        private const string _locationGetNull = "ls_Location_GetAll_Null";

        /// <summary>
        /// Floor storage used by every endpoint; the statistics repository is read only by
        /// GetDetails and GetAll.
        /// </summary>
        private readonly ILocationRepository _locationRepository;
        private readonly IFloorStatisticsRepository _floorStatisticsRepository;
        /// <summary>
        /// Used only after Create and Update, through
        /// UpdateAccessPointsAndPlacementsIfConflictDetected; failures there never reach the HTTP
        /// response.
        /// </summary>
        private readonly ILocationDataAdapter _locationDataAdapter;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="locationRepository">Location repository.</param>
        /// <param name="floorStatisticsRepository">FLoor statistics repository.</param>
        /// <param name="locationDataAdapter">Location data adapter.</param>
        /// <param name="userInfoDataProvider">User info data provider.</param>
        public LocationController(
        ILocationRepository locationRepository,
        IFloorStatisticsRepository floorStatisticsRepository,
        ILocationDataAdapter locationDataAdapter,
        IUserInfoDataProvider userInfoDataProvider)
            : base(userInfoDataProvider)
        {
            // All three dependencies must be non-null; the user info provider is passed on to the
            // base controller.
            ArgumentNullException.ThrowIfNull(locationRepository, nameof(locationRepository));
            ArgumentNullException.ThrowIfNull(floorStatisticsRepository, nameof(floorStatisticsRepository));
            ArgumentNullException.ThrowIfNull(locationDataAdapter, nameof(locationDataAdapter));

            _locationRepository = locationRepository;
            _floorStatisticsRepository = floorStatisticsRepository;
            _locationDataAdapter = locationDataAdapter;

            Log.Debug("Location Controller Initialized");
        }

        /// <summary>
        /// Creates a new resource on the passwed location.
        /// </summary>
        /// <param name="floor">Floor to be created.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Id of the created floor.</returns>
        [HttpPost]
        [Route("")]
        [ProducesResponseType(StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<Guid>> Create([FromBody] Floor floor, CancellationToken token)
        {
            // The null check runs before TraceBegin, so a rejected request returns 400 without any
            // trace entries.
            if (floor == null)
            {
                Log.Error("Floor is null and can't be created");
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, _locationCreateNull);
            }

            // Paired with the TraceEnd in finally, so the trace is closed whether the method
            // returns or the repository throws.
            Log.TraceBegin();

            try
            {
                // Both steps must run before the repository call so the stored row carries the
                // SRID and the user ids. Both dereference floor.Building, and the SRID step also
                // dereferences Building.Position, so a body without them throws here instead of
                // returning 400.
                UpdateFloorData(floor);
                UpdateCreatorFields(floor);

                var id = await _locationRepository.Create(floor, token);

                // Runs only after the floor is stored. Errors in this step are logged inside and
                // swallowed, so a stored floor still returns 201 even if access point creation
                // fails.
                await UpdateAccessPointsAndPlacementsIfConflictDetected(floor, token);

                Log.DebugFormat("Floor ({Name}) is created (id = {Id})", floor.Name, id);

                // The new id, as a string, becomes the Location header value, and the same id is
                // the response body.
                return Created(id.ToString(), id);
            }
            finally
            {
                Log.TraceEnd();
            }

            // Overwrites whatever SRID the client sent on the building position with the fixed
            // value 4326.
            static void UpdateFloorData(Floor floor)
            {
                floor.Building.Position.SRID = 4326;
            }
        }

        /// <summary>
        /// Creates new resources on the passed location.
        /// </summary>
        /// <param name="floors">List of floors to be created.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of ids of the created floors.</returns>
        [HttpPost]
        [Route("bulk")]
        [ProducesResponseType(StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<IEnumerable<Guid>>>
            CreateBulk([FromBody] List<Floor> floors, CancellationToken cancellationToken)
        {
            // A single null element rejects the whole batch with 400. Nothing is stored until
            // every element passes the check.
            if (floors == null || floors.Count == 0 || floors.Contains(null))
            {
                Log.Error("Floor list is null or empty or contains nulls and can't be created");
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, _locationBulkCreateNull);
            }

            Log.TraceBegin();

            try
            {
                // Prepares every floor in memory first, so the repository receives the whole batch
                // in one BulkCreate call.
                floors.ForEach(floor =>
                {
                    UpdateFloorData(floor);
                    UpdateCreatorFields(floor);
                });

                // Only the repository call runs on this path; unlike Create and Update, no access
                // point step follows for the new floors.
                var floorsId = await _locationRepository.BulkCreate(floors, cancellationToken);

                Log.DebugFormat("Bulk created {0} floors", floorsId.Count);

                // There is no single resource to point to, so the Location header is empty and the
                // body carries the list of ids.
                return Created(string.Empty, floorsId);
            }
            finally
            {
                Log.TraceEnd();
            }

            static void UpdateFloorData(Floor floor)
            {
                floor.Building.Position.SRID = 4326;
            }
        }

        /// <summary>
        /// Updates a existing resource with given contents.
        /// </summary>
        /// <param name="idToUpdate">Id of the floor to update.</param>
        /// <param name="floor">Floor contents.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>HTTP 200 or error.</returns>
        [HttpPut]
        [Route("{idToUpdate}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Update([FromRoute] Guid idToUpdate, [FromBody] Floor floor, CancellationToken token)
        {
            // Rejected before TraceBegin, as in Create.
            if (floor == null)
            {
                Log.Error("Floor is null and can't be updated");
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, _locationUpdateNull);
            }

            Log.TraceBegin();

            try
            {
                // Ensure that ID is set in the contents, to protect the API from being updated with a different ID than what is specified in the URL.
                floor.Id = idToUpdate;

                // Same preparation as Create. Creator fields are also rewritten to the current
                // user here, so CreatedBy on the body reflects the updater, not the original
                // author.
                UpdateFloorData(floor);
                UpdateCreatorFields(floor);

                await _locationRepository.Update(floor, token);

                // Only floors with a DataProviderId trigger the adapter. Its failure still lets
                // the method return 200.
                await UpdateAccessPointsAndPlacementsIfConflictDetected(floor, token);

                Log.DebugFormat("Floor {Id} is updated", floor.Id);

                // Returns 200 with no body; what happens when idToUpdate does not exist depends on
                // the repository's Update.
                return Ok();
            }
            finally
            {
                Log.TraceEnd();
            }

            static void UpdateFloorData(Floor floor)
            {
                floor.Building.Position.SRID = 4326;
            }
        }

        /// <summary>
        /// Deletes a resource or a collection of resources.
        /// </summary>
        /// <param name="ids">Floor collection by ids.</param>
        /// <returns>Http result.</returns>
        [HttpDelete]
        [Route("deleteRange")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult> Delete([FromQuery] Guid[] ids)
        {
            // Unlike the other write endpoints, TraceBegin runs before validation here, so the
            // finally block also closes the trace for the 400 and not-found returns.
            Log.TraceBegin();

            try
            {
                // A missing query string binds as null or as an empty array; both give 400.
                if (ids == null || ids.Length == 0)
                {
                    Log.Error("Floor can't be deleted due to empty ids collection");
                    return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, _locationDeleteIdsEmpty);
                }

                var filter = new LocationRequestFilter
                {
                    LocationIds = ids
                };

                if (Log.IsDebugEnabled)
                {
                    // The guard keeps string.Join from building the id list when debug logging is
                    // off.
                    Log.DebugFormat("Floor(s) {Ids} to be deleted", string.Join(',', ids));
                }

                // Looks the ids up first, so only existing floors are deleted. For example, with
                // ids A, B and C, where only A and C exist, DeleteRange receives A and C and B is
                // skipped without error.
                var floors = await _locationRepository.GetAll(filter);

                // When none of the ids exist, the result is 204, the same status as a successful
                // delete, but it is built through the translator with the not-found key.
                if (floors.Count == 0)
                {
                    Log.Debug("No Floors found to be Deleted");
                    return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.NoContent, _locationDeleteNotFound);
                }

                var floorIds = floors.Select(floor => floor.Id).ToArray();
                // Passes the ids the repository returned, not the raw query values.
                await _locationRepository.DeleteRange(floorIds);

                if (floorIds.Length > 0)
                {
                    Log.DebugFormat("Floor(s) {Ids} are deleted.", string.Join(',', floorIds));
                }

                return StatusCode(HttpStatusCode.NoContent);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// Gets specific floor details.
        /// </summary>
        /// <param name="id">Floor Id to query.</param>
        /// <param name="cancellationToken">An optional <see cref="CancellationToken"/> to observe while waiting for task to complete.</param>
        /// <returns>Floor details.</returns>
        [HttpGet]
        [Route("{id}")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FloorDetails>> GetDetails([FromRoute] Guid id, CancellationToken cancellationToken)
        {
            Log.TraceBegin();

            try
            {
                // A null result means no floor has this id, so the endpoint returns 404 and skips
                // the statistics lookup.
                var response = await _locationRepository.Get(id, cancellationToken);

                if (response == null)
                {
                    Log.DebugFormat("Floor {Id} is not found", id);
                    return NotFound();
                }

                // The statistics lookup uses the stored floor's id. A null result is allowed, and
                // the mapper then reports zero cameras and access points.
                var statisticsResponse = await _floorStatisticsRepository.GetFloorStatisticsById(response.Id, cancellationToken);
                // Wraps the single floor in a list so the same batch user lookup used by GetAll
                // can resolve both creator and modifier names.
                var floorsList = new List<Floor>() { response };
                var userInfoCollection = GetAllUserInfo(floorsList);

                var responseModel = BuildFloorDetailsResponseModel(response, userInfoCollection, statisticsResponse);

                Log.DebugFormat("Floor {Id} statistics is obtained", id);

                return Ok(responseModel);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// Gets floor locations summary.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Summary of buildings and floors.</returns>
        [HttpGet]
        [Route("summary")]
        public async Task<ActionResult<IList<BuildingSummary>>> GetSummaries(CancellationToken cancellationToken)
        {
            // An empty filter asks the repository for every location summary. This endpoint has no
            // tracing and never returns 204; no rows gives 200 with an empty list.
            var locationFilter = new LocationRequestFilter();
            var summaries = await _locationRepository.GetAllSummary(locationFilter, cancellationToken);
            var response = BuildSummaries(summaries);
            return Ok(response);
        }

        /// <summary>
        /// Gets all floors with details.
        /// </summary>
        /// <param name="filter">Floor request filter.</param>
        /// <param name="cancellationToken">An optional <see cref="CancellationToken"/> to observe while waiting for task to complete.</param>
        /// <returns>Floor details.</returns>
        [HttpGet]
        [Route("")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<IList<FloorDetails>>> GetAll(LocationRequestFilter filter, CancellationToken cancellationToken)
        {
            // Returns 400 only when binding yields no filter object.
            if (filter == null)
            {
                Log.Error("Floor filter is null and can't be applied");
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, _locationGetNull);
            }

            Log.TraceBegin();

            try
            {
                var floorResponse = await _locationRepository.GetAll(filter, cancellationToken);
                // Loads statistics for all floors regardless of the filter. They are matched to
                // the filtered floors by id in the collection overload of
                // BuildFloorDetailsResponseModel.
                var floorStatisticsResponse = await _floorStatisticsRepository.GetAll(cancellationToken);

                // Returns 204 only when both lists are empty. If no floors match but statistics
                // exist, the result is 200 with an empty list, because the builder iterates floors
                // only.
                if (floorResponse.IsNullOrEmpty() && floorStatisticsResponse.IsNullOrEmpty())
                {
                    return StatusCode(HttpStatusCode.NoContent);
                }

                var responseModel = BuildFloorDetailsResponseModel(floorResponse, floorStatisticsResponse);

                Log.Debug("Floor summary is built");

                return Ok(responseModel);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// Reads the current user id once and copies it into all four creator and modifier fields
        /// of the floor and its building. A null Building throws here.
        /// </summary>
        private void UpdateCreatorFields(Floor floor)
        {
            floor.ModifiedBy = CurrentUserId();
            floor.CreatedBy = floor.ModifiedBy;
            floor.Building.CreatedBy = floor.ModifiedBy;
            floor.Building.ModifiedBy = floor.ModifiedBy;
        }

        /// <summary>
        /// Copies the stored floor and adds display names and device counts. With no statistics,
        /// ConnectedDevices and TotalDevices stay null, and TotalCameras and TotalAccessPoints fall
        /// back to 0.
        /// </summary>
        private static FloorDetails BuildFloorDetailsResponseModel(Floor response, ICollection<UserInfoData> userInfoCollection, FloorStatistics statisticsResponse)
        {
            return new FloorDetails()
            {
                Id = response.Id,
                Name = response.Name,
                CreatedDate = response.CreatedDate,
                CreatedBy = response.CreatedBy,
                ModifiedBy = response.ModifiedBy,
                ValidFrom = response.ValidFrom,
                Description = response.Description,
                LocationImageId = response.LocationImageId,
                DataProviderId = response.DataProviderId,
                FloorReference = response.FloorReference,
                Building = response.Building,
                IsDefault = response.IsDefault,
                FloorLevel = response.FloorLevel,
                GeometryPoint1 = response.GeometryPoint1,
                GeoLocationPoint1 = response.GeoLocationPoint1,
                GeometryPoint2 = response.GeometryPoint2,
                GeoLocationPoint2 = response.GeoLocationPoint2,
                CreatedByName = FindUserInfoByUserId(response.CreatedBy, userInfoCollection),
                ModifiedByName = FindUserInfoByUserId(response.ModifiedBy, userInfoCollection),
                ConnectedDevices = statisticsResponse?.Devices?.ConnectedDevices,
                TotalDevices = statisticsResponse?.Devices?.TotalDevices,
                TotalCameras = statisticsResponse?.SmartObjects.TotalCameras ?? 0,
                TotalAccessPoints = statisticsResponse?.SmartObjects.TotalAccessPoints ?? 0
            };
        }

        /// <summary>
        /// Joins floors to statistics in linear time through a dictionary instead of searching the
        /// statistics list for each floor. The output holds exactly one entry per floor, in input
        /// order.
        /// </summary>
        private List<FloorDetails> BuildFloorDetailsResponseModel(
            ICollection<Floor> floorDetailsCollection,
            ICollection<FloorStatistics> floorStatisticsCollection)
        {
            var floorDetailsResponse = new List<FloorDetails>();
            var floorStatisticsDictionary = new Dictionary<Guid, FloorStatistics>();

            foreach (var statistics in floorStatisticsCollection)
            {
                // TryAdd keeps the first statistics entry for a LocationId and ignores later
                // duplicates instead of throwing.
                floorStatisticsDictionary.TryAdd(statistics.LocationId, statistics);
            }

            // User names are resolved once for the whole collection instead of once per floor.
            var userInfoCollection = GetAllUserInfo(floorDetailsCollection);

            foreach (var floor in floorDetailsCollection)
            {
                // The return value is ignored. A floor without statistics gets null, which the
                // single-floor overload maps to zero or null counts.
                floorStatisticsDictionary.TryGetValue(floor.Id, out var floorStatistics);
                var floorDetail = BuildFloorDetailsResponseModel(floor, userInfoCollection, floorStatistics);
                floorDetailsResponse.Add(floorDetail);
            }

            return floorDetailsResponse;
        }

        /// <summary>
        /// Turns flat summary rows, one per location, into one BuildingSummary per distinct
        /// building, each listing its floors. For example, three rows where two share building X
        /// and one is in building Y give two summaries: X with two floors and Y with one.
        /// </summary>
        private static List<BuildingSummary> BuildSummaries(IEnumerable<LocationSummaryItem> summaries)
        {
            var result = (from loc in summaries
                          group loc by new
                          {
                              // The key uses id, name and type together, so two rows with the same
                              // BuildingId but a different name or type form separate groups.
                              loc.BuildingId,
                              loc.BuildingName,
                              loc.BuildingTypeId
                          }
                into @group
                          select new BuildingSummary
                          {
                              // IconId is BuildingTypeId cast to int. Groups appear in the order
                              // each building first occurs in the input, as LINQ grouping keeps
                              // first-seen order.
                              Id = @group.Key.BuildingId,
                              Name = @group.Key.BuildingName,
                              IconId = (int)@group.Key.BuildingTypeId,
                              Floors = @group.Select(loc => new LocationSummary
                              {
                                  Id = loc.Id,
                                  Name = loc.Name,
                                  DataProviderId = loc.DataProviderId,
                                  FloorLevel = loc.FloorLevel,
                                  IsDefault = loc.IsDefault,
                                  LocationImageId = loc.LocationImageId,
                                  GeoLocationPoint1 = loc.GeoLocationPoint1,
                                  GeoLocationPoint2 = loc.GeoLocationPoint2,
                                  GeometryPoint1 = loc.GeometryPoint1,
                                  GeometryPoint2 = loc.GeometryPoint2,
                              }).ToList()
                          }).ToList();

            return result;
        }

        /// <summary>
        /// Runs only when DataProviderId has a value, passing the floor reference, current user and
        /// image id to the adapter. Every exception, including cancellation, is logged and
        /// swallowed, so callers always continue to their success response.
        /// </summary>
        private async Task UpdateAccessPointsAndPlacementsIfConflictDetected(Floor floor, CancellationToken token)
        {
            try
            {
                if (floor is { DataProviderId: { } dataProviderId })
                {
                    await _locationDataAdapter.CreateAccessPoints(dataProviderId, floor.FloorReference, CurrentUserId(), floor.LocationImageId, token);
                }
            }
            catch (Exception exception)
            {
                Log.Error($"Failed to update access points and placements for Floor", exception);
            }
        }

        /// <summary>
        /// A static logger shared by all controller instances. It is initialized before any
        /// instance member uses it, even though it is declared last.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(LocationController));
    }
}
