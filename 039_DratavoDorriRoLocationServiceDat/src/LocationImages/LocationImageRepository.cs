/*
 * Stores and reads location image records, with each public method opening its own context from
 * the factory and disposing it before returning. Create, BulkCreate and Update run the injected
 * validator before opening a context, and the create paths normalise the extension and set the
 * creation date on the request object itself before saving. Reads either load the whole record or
 * project selected columns, then enrich a single record with dimensions and a name taken from the
 * newest location that references the image. GetAll joins images to locations to work out whether
 * each image is configured, then filters and pages the result.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.LocationImages;

internal sealed class LocationImageRepository : ILocationImageRepository
{
    private readonly IDbContextFactory _dbContextFactory;
    private readonly IValidator<LocationImage> _validator;

    public LocationImageRepository(IDbContextFactory dbContextFactory, IValidator<LocationImage> validator)
    {
        _dbContextFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
        _validator = validator ?? throw new ArgumentNullException(nameof(validator));
    }

    public async Task<Guid> Create(LocationImageSource request, CancellationToken token = default)
    {
        // Validation runs before any context exists, so invalid input throws without touching the
        // database.
        await _validator.ValidateAndThrowAsync(request, token);
        using (var context = _dbContextFactory.CreateContext())
        {
            context.AddOrUpdate(AuditForCreation(request));
            await context.SaveChangesAsync(token);
        }
        // The caller gets back the Id held by the request object it passed in.
        return request.Id;
    }

    public async Task<IList<Guid>> BulkCreate(IEnumerable<LocationImageSource> requests, CancellationToken token = default)
    {
        // The input is listed once so it is not enumerated twice when the validation loop and the
        // add loop run.
        var requestsList = requests as IReadOnlyCollection<LocationImageSource> ?? requests.ToList();
        // Every request is validated before any is added, so a single invalid item throws and
        // nothing in the batch is saved.
        foreach (var request in requestsList) await _validator.ValidateAndThrowAsync(request, token);

        var ids = new List<Guid>();
        using (var context = _dbContextFactory.CreateContext())
        {
            foreach (var request in requestsList)
            {
                context.AddOrUpdate(AuditForCreation(request));
                ids.Add(request.Id);
            }
            // One save call covers the whole batch.
            await context.SaveChangesAsync(token);
        }
        return ids;
    }

    public async Task<bool> Update(LocationImageSource request, CancellationToken token = default)
    {
        await _validator.ValidateForUpdateAsync(request, token);
        using (var context = _dbContextFactory.CreateContext())
        {
            // A missing record is reported as a concurrency exception, not as a false result.
            var imageSource = await context.Get<LocationImageSource>(request.Id)
                ?? throw new DbUpdateConcurrencyException($"Floor plan with Id = {request.Id} is not found");

            imageSource.Name = request.Name;
            imageSource.Image = request.Image;
            // A blank or whitespace ImageSource keeps the stored value instead of clearing it.
            if (!string.IsNullOrWhiteSpace(request.ImageSource))
            {
                imageSource.ImageSource = request.ImageSource;
            }
            // The extension is normalised the same way as on create, e.g. ".PNG" becomes "png",
            // and null stays null.
            imageSource.Extension = request.Extension?.TrimStart('.').ToLowerInvariant();
            imageSource.OriginSourceType = request.OriginSourceType;
            // A null ModifiedBy keeps the existing value.
            imageSource.ModifiedBy = request.ModifiedBy ?? imageSource.ModifiedBy;

            // The result is true only when the save reports at least one written row, so an update
            // that changes nothing returns false.
            return 0 < await context.SaveChangesAsync(token);
        }
    }

    public async Task<bool> Delete(Guid id, CancellationToken token = default)
    {
        using (var context = _dbContextFactory.CreateContext())
        {
            // A stub holding only the Id is enough to mark the row for deletion without loading it
            // first.
            var locationImageSource = new LocationImageSource { Id = id };
            context.Delete(locationImageSource);
            var deleted = 0 < await context.SaveChangesAsync(token);
            if (deleted)
            {
                // Access point cleanup runs only after the save reports at least one deleted row.
                await context.CleanupAccessPoints(token);
            }
            return deleted;
        }
    }

    public async Task<LocationImageSource?> Get(Guid id, CancellationToken token = default)
    {
        using (var context = _dbContextFactory.CreateContext())
        {
            var result = await context.Get<LocationImageSource>(id);
            // A missing record stays null and skips the location lookup.
            result = result == null ? null : await GetImageDetails(result, id, token);
            return result;
        }
    }

    public async Task<IList<LocationImage>> GetAll(LocationImageRequestFilter filter, CancellationToken token = default)
    {
        using (var context = _dbContextFactory.CreateContext())
        {
            return await context.ExecuteQueryAsync<LocationImageSource, List<LocationImage>>(q =>
                {
                    // Newest images come first by ValidFrom. The group join keeps images that no
                    // location references, with an empty location set. An image with an empty
                    // ImageSource takes its name from the first joined location, or an empty
                    // string if there is none.
                    var query =  q.OrderByDescending(s => s.ValidFrom)
                        .GroupJoin(context.GetQuery<LocationDataModel>(), i => i.Id, l => l.LocationImageId, (s, l) => new {LocationImage = s, Locations = l})
                        .Select(s => new LocationImage() // partial data down cast
                                                     {
                                                         Id = s.LocationImage.Id,
                                                         Name = string.IsNullOrEmpty(s.LocationImage.ImageSource) ? (s.Locations.Select(loc => loc.Name).FirstOrDefault() ?? string.Empty) : s.LocationImage.Name,
                                                         CreatedBy = s.LocationImage.CreatedBy,
                                                         CreatedDate = s.LocationImage.CreatedDate,
                                                         ModifiedBy = s.LocationImage.ModifiedBy,
                                                         ValidFrom = s.LocationImage.ValidFrom,
                                                         Extension = s.LocationImage.Extension,
                                                         HasConfigured = s.Locations.Any(),
                                                         DisplayName = s.LocationImage.DisplayName,
                                                         OriginSourceType = s.LocationImage.OriginSourceType,
                                                     });

                     // A null configured type, or any value other than the two handled cases,
                     // leaves the query unfiltered.
                     if (filter.ImageConfiguredType != null)
                     {
                         switch (filter.ImageConfiguredType)
                         {
                             case LocationImageConfiguredType.Unconfigured:
                                 query = query.Where(l => l.HasConfigured == false);
                                 break;
                             case LocationImageConfiguredType.Configured:
                                 query = query.Where(l => l.HasConfigured == true);
                                 break;
                         }
                     }

                     if (filter.RecordCount is not null)
                     {
                         // Paging applies only when RecordCount is set. For example, Skip 20 with
                         // RecordCount 10 returns items 21 to 30 of the ordering. Without
                         // RecordCount, Skip is ignored.
                         query = query.Skip(filter.Skip).Take(filter.RecordCount.Value);
                     }

                        // The lambda returns the query's task, and the outer await waits for it.
                        return query.ToListAsync(token);
                    }
            );
        }
    }

    public async Task<DateTime> GetModifiedDate(Guid id, CancellationToken token = default)
    {
        using (var context = _dbContextFactory.CreateContext())
        {
            // SingleAsync throws when no row has the Id.
            return await context.ExecuteQueryAsync<LocationImageSource, DateTime>(async query =>
                await query.Where(locationImage => locationImage.Id == id)
                    .Select(lis => lis.ValidFrom)
                    .SingleAsync(token)
            );
        }
    }

    public async Task<LocationImageSource?> GetDetails(Guid id, CancellationToken token = default)
    {
        using (var context = _dbContextFactory.CreateContext())
        {
            // The projection leaves out Image, so this path returns record details without the
            // image data. SingleOrDefaultAsync yields null when no row matches.
            var result = await context.ExecuteQueryAsync<LocationImageSource, LocationImageSource?>(async query =>
                await query.Where(locationImage => locationImage.Id == id)
                    .Select(lis => new LocationImageSource()
                                   {
                                       Id = lis.Id,
                                       Name = lis.Name,
                                       CreatedBy = lis.CreatedBy,
                                       CreatedDate = lis.CreatedDate,
                                       ModifiedBy = lis.ModifiedBy,
                                       ValidFrom = lis.ValidFrom,
                                       Extension = lis.Extension,
                                       DisplayName = lis.DisplayName,
                                       OriginSourceType = lis.OriginSourceType,
                                       ImageSource = lis.ImageSource,
                                   })
                    .SingleOrDefaultAsync(token));

            result = result == null ? null : await GetImageDetails(result, id, token);
            return result;
        }
    }

    /// <summary>
    /// Mutates and returns the same instance it is given, using a separate context from the
    /// caller's.
    /// </summary>
    public async Task<LocationImageSource> GetImageDetails(LocationImageSource result, Guid id, CancellationToken token)
    {
        using (var context = _dbContextFactory.CreateContext())
        {
            // Only the location with the latest ValidFrom among those referencing the image is
            // used.
            var location = await context.GetQuery<LocationDataModel>().Where(l => l.LocationImageId == id).OrderByDescending(l => l.ValidFrom).FirstOrDefaultAsync(token);
            if (location == default)
            {
                return result;
            }

            // Dimensions are set only when both geometries are points; otherwise the result keeps
            // whatever Dimensions it already had.
            if (location.GeometryPoint2 is NetTopologySuite.Geometries.Point { } point2 &&
                location.GeometryPoint1 is NetTopologySuite.Geometries.Point { } point1)
            {
                // Width and height are absolute coordinate differences, e.g. points (10,40) and
                // (110,20) give width 100 and height 20.
                result.Dimensions = new Dimensions
                {
                    Width = Math.Abs(point2.Coordinate.X - point1.Coordinate.X),
                    Height = Math.Abs(point2.Coordinate.Y - point1.Coordinate.Y),
                };
            }

            var locationName = location.Name ?? string.Empty;
            // As in GetAll, an image without ImageSource is named after its location.
            result.Name = string.IsNullOrEmpty(result.ImageSource) ? locationName : result.Name;
            return result;
        }
    }

    private static LocationImageSource AuditForCreation(LocationImageSource request)
    {
        // CreatedDate is copied from ModifiedDate on the request object itself, so the caller's
        // instance is changed too.
        request.CreatedDate = request.ModifiedDate;
        request.Extension = request.Extension?.TrimStart('.').ToLowerInvariant();
        return request;
    }
}
