using Microsoft.EntityFrameworkCore;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.LocationImages;

/// <summary>
/// Extensions for LocationImage helper methods.
/// </summary>
internal static class LocationImageExtensions
{
    /// <summary>
    /// Deletes every image of a source whose images all have a null name. Returns the number of
    /// rows deleted, 0 when nothing qualifies.
    /// </summary>
    public static async Task<int> CleanupImages(this IDbContext context, CancellationToken token)
    {
        IQueryable<IGrouping<LocationImageSource, string?>> grouped = context.Query<LocationImageDataModel>()
            .GroupBy(li => li.Source, li => li.Name);
        // Sources with a named image.
        IQueryable<LocationImageSource> toKeep = grouped
            .Where(g => g.Any(name => name != null))
            .Select(g => g.Key);
        // Sources having at least one null-named image, minus those to keep.
        IQueryable<LocationImageSource> toRemove = grouped
            .Where(g => g.Any(name => name == null))
            .Select(g => g.Key)
            .Except(toKeep);
        int removed = 0;

        for (int pageIdx = 0;; pageIdx++)
        {
            // Sources are read 100 at a time. Page n skips 100*n rows of the current query result;
            // a deleted page drops out of that result, so it does not count in n.
            LocationImageSource[] sources = await toRemove.Skip(100 * pageIdx).Take(100).ToArrayAsync(token);

            // An empty page ends the loop with the running total.
            if (sources.Length == 0)
            {
                return removed;
            }

            // At least one of the source has non-null name, do not remove anything
            if (await context.Query<LocationImageDataModel>().AnyAsync(l => l.Name != null && sources.Contains(l.Source), token))
            {
                // One source in the page with a named image leaves the whole page of 100
                // untouched.
                continue;
            }

            // Remove all images from the source
            removed += await context.GetQuery<LocationImageSource>().Where(l => sources.Contains(l)).ExecuteDeleteAsync(token);
            pageIdx--;
        }
    }

    /// <summary>
    /// Left-joins every image with the locations that use it, one row per image and location.
    /// </summary>
    private static IQueryable<TModel> Query<TModel>(this IDbContext context)
        where TModel : LocationImageDataModel, new() =>
        context.GetQuery<LocationImageSource>()
            .GroupJoin(context.GetQuery<LocationDataModel>(), s => s.Id, l => l.LocationImageId, (s, locations) => new { s, locations })
            .SelectMany(x => x.locations.DefaultIfEmpty(), (x, l) => new TModel { Source = x.s, Name = l.Name });
}
