/*
 * Stores cameras and their placements, and the per-call database contexts come from a factory. The
 * create paths fill in audit fields before validation. An update loads the stored camera and
 * copies incoming values and connections onto it, so the tracked entity is what gets saved. Bulk
 * creation saves the cameras, then finds each row's floor image by building and floor name and
 * saves placements; if any step inside its try block throws, it deletes what it added. Lookups
 * filter by XcsId, by a placement's floor image, or by case-insensitive name within an XcsId. The
 * Cook XVA list is passed straight through from a provider.
 */
using System.Net;

using FluentValidation;

using Microsoft.EntityFrameworkCore;

using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.BusinessException;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.ErrorCodes;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.LocationService.Database.Access.Cameras;

internal sealed class CameraRepository : ICameraRepository
{
    /// <summary>
    /// Each method that touches the database opens and disposes its own context from this factory,
    /// so no tracked state is shared between calls.
    /// </summary>
    private readonly IDbContextFactory _dbContextFactory;
    private readonly IValidator<Camera> _validator;
    private readonly IValidator<CameraNameUniqueModel> _cameraUniqueModelValidator;
    private readonly ICookXvaDataProvider _cookXvaDataProvider;

    public CameraRepository(IDbContextFactory dbContextFactory,
        IValidator<Camera> validator,
        ICookXvaDataProvider cookXvaDataProvider,
        IValidator<CameraNameUniqueModel> cameraUniqueModelValidator)
    {
        _dbContextFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
        _validator = validator;
        _cookXvaDataProvider = cookXvaDataProvider ?? throw new ArgumentNullException(nameof(cookXvaDataProvider));
        _cameraUniqueModelValidator = cameraUniqueModelValidator ?? throw new ArgumentNullException(nameof(cameraUniqueModelValidator));
    }

    public async Task<Guid> Create(Camera camera, CancellationToken token = default)
    {
        // Audit fields are filled in first so the validator sees CreatedBy, ModifiedBy and
        // CreatedDate already set.
        SetCreationDetails(camera);
        // An invalid camera throws here, before any context is opened, so nothing is written.
        await _validator.ValidateAndThrowAsync(camera, token);

        using IDbContext context = _dbContextFactory.CreateContext();
        context.AddOrUpdate(camera);
        await context.SaveChangesAsync(token);
        // The Id is read after saving, so any key set while adding or saving is the one returned.
        return camera.Id;
    }

    public async Task<Camera?> GetById(Guid cameraId, CancellationToken token = default)
    {
        using IDbContext context = _dbContextFactory.CreateContext();
        return await context.Get<Camera>(cameraId);
    }

    public async Task<bool> Update(Camera camera, CancellationToken token = default)
    {
        // Validation runs before the lookup, so an invalid update fails without touching the
        // database.
        await _validator.ValidateForUpdateAsync(camera, token);

        using IDbContext context = _dbContextFactory.CreateContext();
        // A missing camera raises an exception here, while Delete reports the same case as false.
        Camera? cameraFromDb = await context.Get<Camera>(camera.Id) ??
                                throw new DbUpdateConcurrencyException($"Camera with Id = {camera.Id} is not found");

        // Values are copied onto the tracked entity rather than attaching the incoming object, so
        // the change tracker decides which columns to write.
        ModifyCamera(camera, cameraFromDb);
        int updatedRecordCount = await context.SaveChangesAsync(token);
        // The result is false only when the save writes no rows.
        return updatedRecordCount > 0;
    }

    public async Task<bool> Delete(Guid id, CancellationToken token = default)
    {
        using IDbContext context = _dbContextFactory.CreateContext();
        Camera? camera = await context.Get<Camera>(id);
        if (camera is null)
        {
            // An unknown id is not an error; the caller gets false.
            return false;
        }
        context.Delete(camera);
        return await context.SaveChangesAsync(token) > 0;
    }

    public async Task<IDictionary<int, Guid>> BulkCreate(
    IEnumerable<CameraBulkModel> requests,
    CancellationToken token = default)
    {
        // The input is materialised once because it is enumerated several times below, and a lazy
        // source would otherwise be re-run each time.
        IReadOnlyCollection<CameraBulkModel> validatedRequests = requests as IReadOnlyCollection<CameraBulkModel>
                                                                 ?? [.. requests];
        // Building and floor names are filtered independently, so the query may also return other
        // building and floor pairs; only exact "Building|Floor" keys are used afterwards.
        IEnumerable<string> rBuildings = validatedRequests.Select(r => r.BuildingName).Distinct();
        IEnumerable<string> rFloorNames = validatedRequests.Select(r => r.FloorName).Distinct();

        // Every row is checked before the context is created, so a bad row aborts the batch with
        // nothing saved.
        foreach (CameraBulkModel request in validatedRequests)
        {
            // Only negative row numbers are rejected here; a repeated row number fails later at
            // Dictionary.Add, inside the try.
            if (request.RowNumber < 0)
            {
                throw new ArgumentException($"Invalid record with row number {request.RowNumber}.");
            }

            SetCreationDetails(request.Camera);
            await _validator.ValidateAndThrowAsync(request.Camera, token);
        }


        // These two collections record what this call added, so the catch block knows what to
        // delete.
        var createdCameras = new Dictionary<int, Camera>();
        var createdPlacements = new List<CameraPlacementModel>();
        using IDbContext context = _dbContextFactory.CreateContext();
        try
        {
            foreach (CameraBulkModel request in validatedRequests)
            {
                // A duplicate RowNumber throws ArgumentException here, which sends control to the
                // catch cleanup.
                createdCameras.Add(request.RowNumber, request.Camera);
                context.AddOrUpdate(request.Camera);
            }

            // The cameras are saved on their own, before the placement save. A later failure
            // therefore has to delete them explicitly in the catch.
            await context.SaveChangesAsync(token);
            //Map each request to a locationImageId based on Building name | Floor Name
            var locationImageByFloorKey = await context.GetQuery<Locations.LocationDataModel>()
                 .Where(b => rBuildings.Contains(b.Building.Name) && rFloorNames.Contains(b.Name))
                 .Join(context.GetQuery<LocationImageSource>(),
                     loc => loc.LocationImageId,
                     locImage => locImage.Id,
                     (loc, locImage) => new { locImage, loc })
                 .ToDictionaryAsync(l => l.loc.Building.Name + "|" + l.loc.Name, l => l.locImage, token);

            // Rows use the same key as the dictionary; for example, building "B1" and floor "F2"
            // look up "B1|F2". A missing pair gives a null LocationImage.
            var requestToLocationImageId = validatedRequests.Select(req =>
                new { Request = req, LocationImage = locationImageByFloorKey.GetValueOrDefault(req.BuildingName + "|" + req.FloorName) })
                .ToList();

            // A single row whose floor has no image fails the whole batch, and the catch then
            // removes the cameras already saved.
            var locationValidationFailed = requestToLocationImageId.FirstOrDefault(x => x.LocationImage == null);
            if (locationValidationFailed != null)
            {
                throw new DbUpdateConcurrencyException(
                    $"Location with Building {locationValidationFailed.Request.BuildingName} and Floor {locationValidationFailed.Request.FloorName} not found!");
            }

            // The Select is lazy and runs once in the foreach below. Each placement takes its
            // CameraId from the camera stored under the same row number and copies that camera's
            // audit fields.
            var cameraPlacementModels = requestToLocationImageId.Select(x => new CameraPlacementModel
            {
                CameraId = createdCameras[x.Request.RowNumber].Id,
                DeviceType = SmartObjectType.Camera,
                Position = new(x.Request.Position.X, x.Request.Position.Y, x.Request.Position.Z),
                FloorImageId = x.LocationImage!.Id,
                CreatedBy = x.Request.Camera.CreatedBy,
                ModifiedBy = x.Request.Camera.ModifiedBy,
                CreatedDate = x.Request.Camera.CreatedDate
            });
            foreach (CameraPlacementModel cameraPlacementModel in cameraPlacementModels)
            {
                context.AddOrUpdate(cameraPlacementModel);
                // Each placement is recorded as soon as it is added, so a failure at the second
                // save can still delete it.
                createdPlacements.Add(cameraPlacementModel);
            }

            await context.SaveChangesAsync(token);

            // The result maps each row number to its camera Id; for example, row 3 maps to the Id
            // of the camera sent on row 3.
            return createdCameras.ToDictionary(r => r.Key, g => g.Value.Id);
        }
        catch (Exception e)
        {
            // Placements are deleted before the cameras they point to by CameraId.
            foreach (CameraPlacementModel createdPlacement in createdPlacements)
            {
                context.Delete(createdPlacement);
            }

            foreach (KeyValuePair<int, Camera> createdCamera in createdCameras)
            {
                context.Delete(createdCamera.Value);
            }

            // CancellationToken.None lets the cleanup save run even when the caller's token caused
            // the failure.
            await context.SaveChangesAsync(CancellationToken.None);
            // Every failure inside the try reaches the caller as this DbUpdateException;
            // validation errors raised before the try are not wrapped.
            throw new DbUpdateException("Bulk upload failed!");
        }
    }

    public async Task<IList<Camera>> GetCamerasByXcsId(int xcsId, CancellationToken token = default)
    {
        // This is the same query as GetCamerasByXvaId; both match the value against Camera.XcsId.
        return await GetCamerasByXvaId(xcsId, token);
    }

    public async Task<IList<Camera>> GetCamerasByXvaId(int xvaId, CancellationToken token = default)
    {
        using IDbContext context = _dbContextFactory.CreateContext();
        return await context.GetQuery<Camera>().Where(camera => camera.XcsId == xvaId).ToListAsync(token);
    }

    public async Task<IList<Camera>> GetByLocationImageId(Guid locationImageId, CancellationToken token = default)
    {
        using IDbContext context = _dbContextFactory.CreateContext();

        // Because this is an inner join, cameras without a placement are left out, and a camera
        // with several placements on this image appears once per placement.
        return await context.GetQuery<Camera>()
            .Join(context.GetQuery<CameraPlacementModel>(),
                camera => camera.Id,
                placement => placement.CameraId,
                (camera, placement) => new { camera, placement })
            .Where(joined => joined.placement.FloorImageId == locationImageId)
            .Select(joined => joined.camera)
            .ToListAsync(token);
    }

    public async Task<IReadOnlySet<CameraNameUniqueModel>> GetExistingCameraNames(List<CameraNameUniqueModel> cameraNameUniqueModels
        , CancellationToken token = default)
    {
        // All models are validated before a context is opened; the first invalid one throws.
        foreach (CameraNameUniqueModel? cameraNameUniqueModel in cameraNameUniqueModels)
        {
            await _cameraUniqueModelValidator.ValidateAndThrowAsync(cameraNameUniqueModel, token);
        }
        using IDbContext context = _dbContextFactory.CreateContext();
        // Input names are trimmed and lowercased; for example, " Lobby " becomes "lobby".
        var inputs = cameraNameUniqueModels.Select(x => new { x.XcsId, NormalizedName = x.Name.Trim().ToLowerInvariant() }).ToList();
        var xcsIds = inputs.Select(x => x.XcsId).Distinct().ToList();

        // Only cameras whose XcsId appears in the input are loaded. Stored names are lowercased
        // here but not trimmed.
        var dbData = await context.GetQuery<Camera>()
            .Where(c => xcsIds.Contains(c.XcsId))
            .Select(c => new
            {
                c.XcsId,
                c.Name,
                NormalizedName = c.Name.ToLowerInvariant()
            })
            .ToListAsync(token);

        // Stored names are grouped per XcsId into sets, so each input is a single membership test.
        var dbLookup = dbData
            .GroupBy(x => x.XcsId)
            .ToDictionary(g => g.Key, g => g.Select(x => x.NormalizedName).ToHashSet());

        // The result carries the stored spelling of the name. For example, input (7, " Lobby ")
        // matching stored "LOBBY" returns (7, "LOBBY").
        return inputs
                .Where(i => dbLookup.TryGetValue(i.XcsId, out var names) && names.Contains(i.NormalizedName))
                .Select(input =>
                {
                    // First always finds a row here, because the Where above kept only inputs
                    // present in lookups built from this same dbData.
                    var match = dbData.First(d =>
                        d.XcsId == input.XcsId && d.NormalizedName == input.NormalizedName);

                    return new CameraNameUniqueModel
                    {
                        XcsId = match.XcsId,
                        Name = match.Name,
                    };
                })
                .ToHashSet();
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyCollection<CookDatabaseXvaModel>> GetAllXvaFromCookDatabase(CancellationToken token = default)
    {
        return await _cookXvaDataProvider.GetAllXvasFromCookDatabase(token);
    }

    /// <summary>
    /// A null camera is ignored. Otherwise each of CreatedBy and ModifiedBy fills the other when it
    /// is missing, and both stay null only if neither was set.
    /// </summary>
    private static void SetCreationDetails(Camera? value)
    {
        if (value is null) return;

        var currentDate = DateTime.UtcNow;
        value.ModifiedBy ??= value.CreatedBy;
        value.CreatedBy ??= value.ModifiedBy;
        // CreatedDate is always overwritten with the current UTC time, even if the caller supplied
        // one.
        value.CreatedDate = currentDate;

        // Connections inherit the camera's audit names only where their own are null, and all of
        // them share the camera's timestamp.
        foreach (CameraConnection connection in value.ConnectionInfo)
        {
            connection.ModifiedBy ??= value.CreatedBy;
            connection.CreatedBy ??= value.ModifiedBy;
            connection.CreatedDate = currentDate;
        }
    }

    /// <summary>
    /// CreatedBy and CreatedDate of the stored camera are left as they are. ValidFrom is set to the
    /// current UTC time on every update.
    /// </summary>
    private static void ModifyCamera(Camera newCamera, Camera cameraFromDb)
    {
        var currentDate = DateTime.UtcNow;
        cameraFromDb.XcsId = newCamera.XcsId;
        cameraFromDb.Name = newCamera.Name;
        cameraFromDb.HostName = newCamera.HostName;
        cameraFromDb.Manufacturer = newCamera.Manufacturer;
        cameraFromDb.Model = newCamera.Model;
        cameraFromDb.IpAddress = newCamera.IpAddress;
        cameraFromDb.MacAddress = newCamera.MacAddress;
        cameraFromDb.Serial = newCamera.Serial;
        cameraFromDb.Fqdn = newCamera.Fqdn;
        cameraFromDb.HasConsent = newCamera.HasConsent;
        // A null ModifiedBy in the request keeps the stored value.
        cameraFromDb.ModifiedBy = newCamera.ModifiedBy ?? cameraFromDb.ModifiedBy;
        cameraFromDb.ValidFrom = currentDate;
        ModifyCameraConnection(newCamera, cameraFromDb, currentDate);
    }

    private static void ModifyCameraConnection(Camera newCamera, Camera cameraFromDb, DateTime currentDate)
    {
        // Connections whose type is absent from the request are removed first, so the loop below
        // only updates or adds.
        RemoveConnections(newCamera, cameraFromDb);
        foreach (CameraConnection connectionInfo in newCamera.ConnectionInfo)
        {
            // Connections are matched by ConnectionType, so at most one stored connection per type
            // is updated.
            CameraConnection? existingConnection = cameraFromDb.ConnectionInfo?
                .FirstOrDefault(connection => connection.ConnectionType == connectionInfo.ConnectionType);
            if (existingConnection != null)
            {
                existingConnection.ModifiedBy = newCamera.ModifiedBy;
                existingConnection.ValidFrom = currentDate;
                existingConnection.Username = connectionInfo.Username;
                UpdateSpecificConnectionType(existingConnection, connectionInfo);
                // A null credential in the request leaves the stored credential unchanged.
                if (connectionInfo.Credential is null)
                {
                    continue;
                }
                // A credential row is created only when none exists, and it is linked to this
                // connection's Id.
                existingConnection.Credential ??= new()
                {
                    CameraConnectionId = existingConnection.Id
                };
                existingConnection.Credential.Secret = connectionInfo.Credential.Secret;
            }
            else
            {
                // Undefined connection types are rejected only when they would become new
                // connections.
                if (!Enum.IsDefined(connectionInfo.ConnectionType))
                {
                    throw new BusinessLogicException(CameraErrorCodes.WrongConnectionType,
                        "Please Specify the Correct Connection Type", HttpStatusCode.BadRequest);
                }
                //create a new credential for this.
                CameraCredential? credential = connectionInfo.Credential is not null
                    ? new CameraCredential { Secret = connectionInfo.Credential.Secret }
                    : null;
                // The copy made with "with" keeps the request object out of the context. Its Id is
                // cleared, and its audit names come from the stored camera rather than the
                // request.
                CameraConnection newConnection = connectionInfo with
                {
                    Id = Guid.Empty,
                    CameraId = cameraFromDb.Id,
                    CreatedBy = cameraFromDb.CreatedBy,
                    ModifiedBy = cameraFromDb.ModifiedBy,
                    CreatedDate = currentDate,
                    Credential = credential
                };
                // If the stored camera has no ConnectionInfo collection, the conditional access
                // means nothing is added.
                cameraFromDb.ConnectionInfo?.Add(newConnection);
            }
        }
    }

    /// <summary>
    /// Updates the properties of a specific camera connection type based on the provided connection information.
    /// </summary>
    /// <param name="existing">The existing camera connection object to be updated. Must be either an OnvifConnection or an RtspConnection.</param>
    /// <param name="newConnectionInfo">The new connection information containing updated property values. The connection type must match the existing
    /// object.</param>
    private static void UpdateSpecificConnectionType(CameraConnection existing, CameraConnection newConnectionInfo)
    {
        // Both sides are cast to the same subclass, so the request must use the stored
        // connection's concrete type or the cast throws. Types other than Onvif and Rtsp only get
        // the common fields set by the caller.
        switch (existing.ConnectionType)
        {
            case CameraConnectionType.Onvif:
                {
                    //Updating specific connection type  based on the new connection type
                    var existingOnvifConnection = (OnvifConnection)existing;
                    var newOnvifConnection = (OnvifConnection)newConnectionInfo;
                    existingOnvifConnection.DeviceServiceUri = newOnvifConnection.DeviceServiceUri;
                    existingOnvifConnection.Enabled = newOnvifConnection.Enabled;
                    existingOnvifConnection.IgnoreCertificateErrors = newOnvifConnection.IgnoreCertificateErrors;
                    break;
                }
            case CameraConnectionType.Rtsp:
                {
                    var existingRtspConnection = (RtspConnection)existing;
                    var newRtspConnection = (RtspConnection)newConnectionInfo;
                    existingRtspConnection.DeviceServiceUri = newRtspConnection.DeviceServiceUri;
                    existingRtspConnection.PreviewStreamUri = newRtspConnection.PreviewStreamUri;
                    break;
                }
        }
    }

    /// <summary>
    /// Removes camera connections from the specified camera record if they are not present in the new camera configuration.
    /// </summary>
    /// <remarks>This method ensures that only connections with connection types included in the new camera
    /// configuration are retained in the existing camera record. Connections with types not matching those in the new
    /// configuration are removed. This operation modifies the <paramref name="cameraFromDb"/> object in place.</remarks>
    /// <param name="newCamera">The new camera configuration containing the connections to retain. Cannot be <see langword="null"/>.</param>
    /// <param name="cameraFromDb">The camera record from the database whose connections will be evaluated and updated. Cannot be <see langword="null"/>.</param>
    private static void RemoveConnections(Camera newCamera, Camera cameraFromDb)
    {
        // Only Onvif and Rtsp connections are considered for removal; connections of any other
        // type are kept.
        CameraConnectionType[] connectionTypes = [CameraConnectionType.Onvif, CameraConnectionType.Rtsp];
        foreach (CameraConnectionType connectionType in connectionTypes)
        {
            CameraConnection? existingConnection = cameraFromDb.ConnectionInfo?
                .FirstOrDefault(connection => connection.ConnectionType == connectionType);
            if (existingConnection is not null
                && !newCamera.ConnectionInfo.Any(connection => connection.ConnectionType == existingConnection.ConnectionType))
            {
                //Remove the connection if it already exists, but not in the new connection info.
                cameraFromDb.ConnectionInfo!.Remove(existingConnection);
            }
        }
    }
}
