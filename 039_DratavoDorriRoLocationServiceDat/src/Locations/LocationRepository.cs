/*
 * Stores floor locations and their buildings in the database and, after each save, sends a create,
 * update or delete event to a location service instance found by the first affected location id.
 * Each public method opens its own context from the factory and disposes it in a finally block, so
 * tracked entities never carry over between calls. Write methods follow one order: validate the
 * floor, load the related building and default-floor rows, change flags on the tracked entities,
 * save once, run the cleanup helpers where used, then send the event. The default-floor flag of a
 * building's other floors is cleared through ResetDefault, ChooseDefaultFloor and the bulk helpers
 * PrepareDefaultLocations and SetDefaultLocation. Read methods share FilterLocations for their id
 * and name filters.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Database.Access.LocationImages;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations
{
    /// <summary>
    /// Location repo is used to create, update and delete locations into the database.
    /// </summary>
    internal sealed class LocationRepository : ILocationRepository
    {
        private readonly IDbContextFactory _dbContextFactory;
        /// <summary>
        /// Used only by SendLocationEvent, to resolve an event router for a location id.
        /// </summary>
        private readonly ILocationServiceClient _locationServiceClient;
        private readonly ILogger<LocationRepository> _logger;
        private readonly IValidator<Floor> _validator;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationRepository"/> class.
        /// </summary>
        /// <param name="dbContextFactory">Db service used to handle database requests for locations.</param>
        /// <param name="validator">Validator to confirm model validility during creation and update.</param>
        /// <param name="locationServiceClient">Service used to find LocationService instance associated with the location.</param>
        /// <param name="logger">Service used to log.</param>
        public LocationRepository(IDbContextFactory dbContextFactory, IValidator<Floor> validator, ILocationServiceClient locationServiceClient, ILogger<LocationRepository> logger)
        {
            _dbContextFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
            _validator = validator ?? throw new ArgumentNullException(nameof(validator));
            _locationServiceClient = locationServiceClient;
            _logger = logger;
        }

        /// <inheritdoc />
        public async Task<Guid> Create(Floor request, CancellationToken token = default)
        {
            LocationDataModel location;
            // Trimming before validation means the validator judges the trimmed name, and a null
            // name reaches it as an empty string.
            request.Name = request.Name?.Trim() ?? "";
            await _validator.ValidateAndThrowAsync(request, token);

            var context = _dbContextFactory.CreateContext();
            Building? building;
            try
            {
                location = request.ToDataModel();
                // Create matches an existing building by PlaceId, while BulkCreate matches by
                // name; SingleOrDefaultAsync throws if more than one building has the same
                // PlaceId.
                building = await context.LoadEntities<Building, Building?>(
                    q => q.SingleOrDefaultAsync(b => b.PlaceId == location.Building.PlaceId, token));

                if (building is null)
                {
                    // A building not found by PlaceId has any id from the request cleared, and the
                    // first floor of that building is made its default whatever the request said.
                    location.Building.Id = Guid.Empty;
                    location.IsDefault = true;
                }
                else
                {
                    // The building is only marked as changed when its name or type actually
                    // differs from the request.
                    if (location.Building.Name != building.Name || location.Building.BuildingTypeId != building.BuildingTypeId)
                    {
                        building.Name = location.Building.Name;
                        building.BuildingTypeId = location.Building.BuildingTypeId;
                        building.ModifiedBy = location.ModifiedBy;
                    }

                    if (location.IsDefault)
                    {
                        // Guid.Empty is the excluded id because the new location is not yet saved,
                        // so every current default floor of this building loses its flag.
                        await ResetDefault(context, building.Id, Guid.Empty);
                    }

                    // Pointing the location at the tracked building links it to the existing row,
                    // and the building edits above are written by the same SaveChangesAsync.
                    location.Building = building;
                }

                context.AddOrUpdate(location);
                await context.SaveChangesAsync(token);

                // The event is sent only after the save succeeded; if no router is found,
                // SendLocationEvent logs an error and the new id is still returned.
                await SendLocationEvent(new LocationEvent(CrudEventType.Create, location.Id, location.DataProviderId));

                return location.Id;
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <inheritdoc />
        public async Task<IList<Guid>> BulkCreate(IEnumerable<Floor> requests, CancellationToken token = default)
        {
            // Keeps the input from being enumerated more than once; an input that is already a
            // read-only collection is used without copying.
            var requestsList = requests as IReadOnlyCollection<Floor> ?? requests.ToList();

            // Every request is validated before any database work, so a single invalid request
            // throws before anything is saved.
            foreach (var req in requestsList)
                await _validator.ValidateAndThrowAsync(req, token);

            var createdLocations = new List<LocationDataModel>();
            var context = _dbContextFactory.CreateContext();
            try
            {
                var distinctBuildingNames = requestsList.Select(l => l.Building.Name).Distinct();
                var buildings = await context.LoadEntities<Building, List<Building>>(
                    q => q.Where(l => distinctBuildingNames.Contains(l.Name)).ToListAsync(token));

                // Default flags are settled on the request objects first, so the ToDataModel calls
                // below copy the final IsDefault values.
                await PrepareDefaultLocations(context, requestsList, buildings, token);

                foreach (var req in requestsList)
                {
                    var location = req.ToDataModel();
                    // The list also holds buildings added earlier in this loop, so two requests
                    // for the same new building name share one Building instance. Example:
                    // requests for floors 0 and 1 of a new building "B"; floor 0 adds its building
                    // at the add below, and floor 1 then finds it here.
                    var building = buildings.Find(b => b.Name == location.Building.Name);
                    var newBuilding = false;

                    if (building is null)
                    {
                        location.Building.Id = Guid.Empty;
                        newBuilding = true;
                    }
                    else
                    {
                        location.Building = building;
                    }

                    context.AddOrUpdate(location);
                    createdLocations.Add(location);

                    if (newBuilding)
                    {
                        buildings.Add(location.Building);
                    }
                }

                // All locations are written in one save, then one event is sent per location in
                // request order.
                await context.SaveChangesAsync(token);
                foreach (var loc in createdLocations)
                {
                    await SendLocationEvent(new LocationEvent(CrudEventType.Create, loc.Id, loc.DataProviderId));
                }

                return createdLocations.Select(l => l.Id).ToList();
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <inheritdoc />
        public async Task<bool> Update(Floor floor, CancellationToken token = default)
        {
            floor.Name = floor.Name?.Trim() ?? "";
            await _validator.ValidateForUpdateAsync(floor, token);
            var context = _dbContextFactory.CreateContext();
            LocationDataModel location;
            string referenceIncomingFloor;
            string referenceOutgoingFloor;
            try
            {
                // A missing location is reported as a concurrency failure, the same kind of
                // exception a row deleted by another writer would cause.
                location = await context.Get<LocationDataModel>(floor.Id) ?? throw new DbUpdateConcurrencyException(message: $"Location with Id = {floor.Id} is not found");
                // The old floor references are captured before the request is copied onto the
                // tracked entity, so the later comparison sees the values from before the update.
                referenceIncomingFloor = location.IncomingId;
                referenceOutgoingFloor = location.OutgoingId;

                // A floor made default clears the flag on the other floors of its building and
                // keeps its own. A default floor being unset keeps the flag if ChooseDefaultFloor
                // returns false.
                if (floor.IsDefault)
                {
                    await ResetDefault(context, location.Building.Id, location.Id);
                }
                else if (location.IsDefault && !await context.ChooseDefaultFloor(location.Building.Id, location.Id))
                {
                    floor.IsDefault = true;
                }

                // Copies the request's values onto the tracked entity, which the next save writes.
                floor.ToDataModel(location);
                var actualOperation = await context.SaveChangesAsync(token);
                await context.CleanupImages(token);

                // The references are compared case-insensitively, and the result is carried in the
                // update event.
                var isFloorReferenceChange = !string.Equals(referenceIncomingFloor, floor.FloorReference.IncomingId, StringComparison.OrdinalIgnoreCase) ||
                     !string.Equals(referenceOutgoingFloor, floor.FloorReference.OutgoingId, StringComparison.OrdinalIgnoreCase);

                await SendLocationEvent(new LocationEvent(CrudEventType.Update, location.Id, location.DataProviderId, isFloorReferenceChange));

                // An update that changes no column returns false, but the update event has already
                // been sent.
                return 0 < actualOperation;
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <inheritdoc />
        public async Task<bool> Delete(Guid id, CancellationToken token = default)
        {
            var context = _dbContextFactory.CreateContext();
            LocationDataModel location;
            try
            {
                location = await context.Get<LocationDataModel>(id);
                if (location == null)
                {
                    // An unknown id returns false without saving or sending an event.
                    return false;
                }

                context.Delete(location);

                // The expected row count is one for the delete, plus one when ChooseDefaultFloor
                // reports that another floor took the default flag. Example: deleting the default
                // floor of a two-floor building expects 2, and the method returns true only if the
                // save reports exactly 2 rows.
                var expectedOperations = 1;
                if (location.IsDefault && await context.ChooseDefaultFloor(location.Building.Id, id))
                {
                    expectedOperations++;
                }

                var actualOperations = await context.SaveChangesAsync(token);
                // The building and image cleanups run after the save, so they act on the state
                // with this location already removed.
                await context.CleanupBuildings(token);
                await context.CleanupImages(token);

                await SendLocationEvent(new LocationEvent(CrudEventType.Delete, location.Id, location.DataProviderId));

                return actualOperations == expectedOperations;
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <inheritdoc />
        public async Task<bool> DeleteRange(Guid[] locationIds, CancellationToken token = default)
        {
            var context = _dbContextFactory.CreateContext();
            List<LocationDataModel> locations;
            Guid[] dataProviderIds;
            Guid[] foundLocationIds;

            try
            {
                // Ids that match no location are ignored; only the locations found are deleted and
                // reported.
                locations = await context.LoadEntities<LocationDataModel, List<LocationDataModel>>(
                    q => q.Where(l => locationIds.Contains(l.Id))
                    .ToListAsync(token));

                // Null provider ids are dropped, and a provider shared by several locations
                // appears once.
                dataProviderIds = locations
                    .Where(l => l.DataProviderId != null)
                    .Select(l => (Guid)l.DataProviderId!)
                    .Distinct()
                    .ToArray();

                await context.MarkLocationsForDeletion(locations);

                // Any written row counts as success, even if fewer locations were found than
                // requested.
                var result = 0 < await context.SaveChangesAsync(token);
                await context.CleanupBuildings(token);
                await context.CleanupImages(token);

                // When nothing was saved the cleanups have still run, but no event is sent.
                if (!result)
                {
                    return result;
                }

                foundLocationIds = locations
                    .Select(l => l.Id)
                    .ToArray();

                // One event lists all deleted locations and their providers, and it is routed by
                // the first location id.
                await SendLocationEvent(new LocationEvent(CrudEventType.Delete, foundLocationIds, dataProviderIds));

                return result;
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <inheritdoc />
        public async Task<IList<LocationSummaryItem>> GetAllSummary(LocationRequestFilter filter, CancellationToken token = default)
        {
            var context = _dbContextFactory.CreateContext();
            try
            {
                // The projection runs inside the query, so only the summary columns and converted
                // points are returned instead of full entities.
                return await context.ExecuteQueryAsync<LocationDataModel, List<LocationSummaryItem>>(
                    queryBuilder: query =>
                    {
                        var filteredQuery = FilterLocations(query, filter);
                        return filteredQuery.Select(l => new LocationSummaryItem(l.Id)
                        {
                            Name = l.Name,
                            BuildingId = l.Building.Id,
                            BuildingName = l.Building.Name,
                            BuildingTypeId = l.Building.BuildingTypeId,
                            DataProviderId = l.DataProviderId,
                            FloorLevel = l.FloorLevel,
                            IsDefault = l.IsDefault,
                            LocationImageId = l.LocationImageId,
                            GeoLocationPoint1 = l.GeoLocationPoint1.ToPointDouble(),
                            GeoLocationPoint2 = l.GeoLocationPoint2.ToPointDouble(),
                            GeometryPoint1 = l.GeometryPoint1.ToPointSingle(),
                            GeometryPoint2 = l.GeometryPoint2.ToPointSingle()
                        }).ToListAsync(token);
                    }
                );
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <inheritdoc />
        public async Task<IList<Floor>> GetByDataProviderId(Guid dataProviderId, CancellationToken token = default)
        {
            var context = _dbContextFactory.CreateContext();
            try
            {
                return await context.ExecuteQueryAsync<LocationDataModel, List<Floor>>(
                    queryBuilder: q => q.Where(l => l.DataProviderId == dataProviderId)
                        .Select(l => l.ToFloor()).ToListAsync(token)
                );
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <inheritdoc />
        public async Task<IList<Floor>> GetAll(LocationRequestFilter filter, CancellationToken token = default)
        {
            // Loads full entities through a separate context and converts them to floors in memory
            // after that context is disposed.
            var locations = await GetAllLocations(filter, token);
            return locations.Select(item => item.ToFloor()).ToList();
        }

        /// <inheritdoc />
        public async Task<Floor?> Get(Guid id, CancellationToken token = default)
        {
            var context = _dbContextFactory.CreateContext();
            try
            {
                var dbModel = await context.Get<LocationDataModel>(id);
                return dbModel.ToFloor();
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <summary>
        /// Only changes the tracked entities; the caller's later SaveChangesAsync writes them. The
        /// excluded location id keeps its own flag, and this query gets no cancellation token.
        /// </summary>
        private async Task ResetDefault(IDbContext context, Guid buildingId, Guid locationId)
        {
            var locations = await context.LoadEntities<LocationDataModel, List<LocationDataModel>>(
                q => q.Where(l => l.IsDefault && l.Building.Id == buildingId && l.Id != locationId).ToListAsync());

            foreach (var location in locations)
            {
                location.IsDefault = false;
            }
        }

        private async Task<IList<LocationDataModel>> GetAllLocations(LocationRequestFilter filter, CancellationToken token = default)
        {
            var context = _dbContextFactory.CreateContext();
            try
            {
                return await context.ExecuteQueryAsync<LocationDataModel, List<LocationDataModel>>(
                    queryBuilder: query =>
                    {
                        var filteredQuery = FilterLocations(query, filter);
                        return filteredQuery.ToListAsync(token);
                    }
                );
            }
            finally
            {
                context?.Dispose();
            }
        }

        /// <summary>
        /// Filters are combined with AND; a null or empty id list and blank names add no condition,
        /// and names must match exactly.
        /// </summary>
        private static IQueryable<LocationDataModel> FilterLocations(IQueryable<LocationDataModel> query, LocationRequestFilter filter)
        {
            if (filter.LocationIds != null && filter.LocationIds.Length != 0)
            {
                query = query.Where(item => filter.LocationIds.Contains(item.Id));
            }

            if (!string.IsNullOrWhiteSpace(filter.BuildingName))
            {
                query = query.Where(item => item.Building.Name == filter.BuildingName);
            }

            if (!string.IsNullOrWhiteSpace(filter.LocationName))
            {
                query = query.Where(item => item.Name == filter.LocationName);
            }

            return query;
        }

        /// <summary>
        /// One router is resolved per event from the first location id; an event with no ids is
        /// looked up with Guid.Empty.
        /// </summary>
        private async Task SendLocationEvent(LocationEvent eventToHandle)
        {
            _logger.LogTrace("Location Event {@Event} raised due to changes in database", eventToHandle);

            var locationId = eventToHandle.LocationIds.FirstOrDefault();
            // A null router is logged and skipped instead of thrown, so the database change stays
            // saved even when no event is delivered.
            var locationEventRouterService = await _locationServiceClient.GetService<IEventRouter<LocationEvent>>(locationId);

            if (locationEventRouterService == null)
            {
                _logger.LogError("There is no LocationService instance available to handle events for location {LocationId}.", locationId);
                return;
            }

            await locationEventRouterService.Route(eventToHandle);
        }

        private static async Task PrepareDefaultLocations(IDbContext context, IReadOnlyCollection<Floor> requestsList, List<Building> buildings, CancellationToken token)
        {
            // Only buildings that already exist are queried, since new buildings cannot have saved
            // default floors.
            var buildingIds = buildings.Select(b => b.Id);
            var existingDefaultLocations = await context.LoadEntities<LocationDataModel, List<LocationDataModel>>(
                q => q.Where(l => l.IsDefault && buildingIds.Contains(l.Building.Id)).ToListAsync(token));

            var floorsGroupedByBuildingName = requestsList.GroupBy(l => l.Building.Name);

            foreach (var group in floorsGroupedByBuildingName)
            {
                SetDefaultLocation(buildings, group, existingDefaultLocations);
            }
        }

        /// <summary>
        /// Settles the default flags for one building's requests. A new building with no requested
        /// default gets its lowest floor marked. An existing building that receives a requested
        /// default loses its saved default, and only the lowest requested default is kept. Example:
        /// requests for levels 3 and 1 both marked default on an existing building clear the saved
        /// default, keep level 1 and unset level 3. An existing building with no requested default
        /// is left unchanged.
        /// </summary>
        private static void SetDefaultLocation(List<Building> buildings, IGrouping<string, Floor> floorsGroupedByBuildingName, List<LocationDataModel> existingDefaultLocations)
        {
            // Find existing building
            var building = buildings.Find(b => b.Name == floorsGroupedByBuildingName.Key);

            // Get requested default locations
            var requestedDefaultLocations = floorsGroupedByBuildingName.Where(l => l.IsDefault)
                .OrderBy(l => l.FloorLevel).ToList();

            if (building is null && requestedDefaultLocations.Count == 0)
            {
                var minRequestedFloorLocation = floorsGroupedByBuildingName.MinBy(l => l.FloorLevel);
                if (minRequestedFloorLocation != null)
                {
                    minRequestedFloorLocation.IsDefault = true;
                }
            }

            // If building exists and have new default then reset existing default in DB
            if (building is not null && requestedDefaultLocations.Count > 0)
            {
                // Find returns only the first saved default for this building, so only that row is
                // cleared.
                var existingLocation = existingDefaultLocations.Find(l => l.Building.Id == building.Id);
                if (existingLocation != null)
                {
                    existingLocation.IsDefault = false;
                }
            }

            // Discard extra default locations
            foreach (var loc in requestedDefaultLocations.Skip(1))
            {
                loc.IsDefault = false;
            }
        }
    }
}
