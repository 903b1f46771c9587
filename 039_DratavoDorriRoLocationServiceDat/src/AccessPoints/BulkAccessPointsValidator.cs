/*
 * Checks a batch of access point rows against stored data. A row conflicts when an access point
 * with the same name, ignoring case, is already placed on the floor image that the row's building
 * and floor resolve to, or when its BSSID is already stored. The floor image lookup and the name
 * lookup run at the same time on two separately created contexts. The first context is reused for
 * the BSSID lookup once both finish. Conflicting row numbers go into the message arguments and the
 * check fails; with no conflicts it passes.
 */
using FluentValidation;
using FluentValidation.Validators;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

/// <summary>
/// Validation to check if the provided BSSID or Access point name exists already in the database
/// </summary>
internal class BulkAccessPointsValidator : IAsyncPropertyValidator<BulkAccessPointValidationModel, IList<BulkAccessPointRowModel>>
{
    /// <summary>
    /// Creates a fresh context per use, so the concurrent queries below never share one.
    /// </summary>
    private readonly IDbContextFactory _contextFactory;
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="BulkAccessPointsValidator" /> class.
    /// </summary>
    /// <param name="contextFactory">Context factory</param>
    /// <param name="logger">The logger</param>
    public BulkAccessPointsValidator(
       IDbContextFactory contextFactory,
       ILogger<BulkAccessPointsValidator> logger)
    {
        _contextFactory = contextFactory;
        _logger = logger;
    }

    /// <summary>
    /// Gets the validator name
    /// </summary>
    public string Name => nameof(BulkAccessPointsValidator);

    /// <summary>
    /// The default message template
    /// </summary>
    /// <param name="errorCode">Error code</param>
    public string GetDefaultMessageTemplate(string errorCode)
        => "CSV Data contains duplicated Access Point names and/or duplicated BssIds in the given request ";

    /// <summary>
    /// Checks if the Access Point names or Bssids exist already in the Database 
    /// </summary>
    /// <param name="context">Validation context</param>
    /// <param name="rows">Rows to validate</param>
    /// <param name="cancellation">Cancellation token</param>
    public async Task<bool> IsValidAsync(
        ValidationContext<BulkAccessPointValidationModel> context,
        IList<BulkAccessPointRowModel> rows,  
        CancellationToken cancellation)
    {
        // Two contexts are needed because an EF Core context cannot run two queries at once; both
        // are disposed when the method returns.
        using var context1 = _contextFactory.CreateContext();

        // The sets drop repeated names and BSSIDs, so each query receives each value once.
        var uniqueAccessPoints = rows.Select(row => row.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var uniqueBssIds = rows.Select(row => row.BssId.ConvertToBytes()).ToHashSet(new BssIdComparer());
        // Keys join building and floor with a bar and are lower-cased, so "Main" and "F1" become
        // "main|f1"; the next query builds the same form in SQL so the two compare equal.
        var rBuildingFloorPairs = rows.Select(r => BuildKey(r.BuildingName, r.FloorName))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Maps each requested building and floor key to the id of its floor image; a floor with no
        // joined image is absent from the dictionary.
        var locImagesTask = context1.GetQuery<LocationDataModel>()
            .Where(b => rBuildingFloorPairs.Contains((b.Building.Name + "|" + b.Name).ToLower()))
            .Join(context1.GetQuery<LocationImageSource>(), l => l.LocationImageId, lImage => lImage.Id,
                (l, lImage) => new { BuildingName = l.Building.Name, FloorName = l.Name, FloorImageId = lImage.Id })
            .ToDictionaryAsync(l => BuildKey(l.BuildingName, l.FloorName), l => l.FloorImageId, StringComparer.OrdinalIgnoreCase, cancellation);

        using var context2 = _contextFactory.CreateContext();

        // Loads the name and floor image id of each placed access point whose name appears in the
        // request; an access point without a placement row drops out of the join.
        var existingNamesTask = context2.GetQuery<AccessPointDataModel>()
            .Join(context2.GetQuery<AccessPointPlacementModel>(), ap => ap.Id, apPlacement => apPlacement.AccessPointId,
            (ap, apPlacement) => new { ap.Name, ap.Id, apPlacement.FloorImageId })
            .Where(ap => uniqueAccessPoints.Contains(ap.Name))
            .Select(ap => new { ap.Name, ap.FloorImageId })
            .ToListAsync(cancellation);

        // Both queries must complete before their results are read and before context1 is queried
        // again.
        await Task.WhenAll(locImagesTask, existingNamesTask);

        var locImages = await locImagesTask;
        var existingNamesList = await existingNamesTask;

        // Pairs each lower-cased name with its floor image id, so a name only conflicts on the
        // same floor image.
        var existingNamesHashSet = existingNamesList
            .Select(n => (Name: n.Name.ToLowerInvariant(), n.FloorImageId))
            .ToHashSet();

        // A row whose building and floor resolve to no image looks up the default id value, so it
        // only matches placements stored with that default.
        var duplicatedApNames = rows
            .Where(row => existingNamesHashSet.Contains((row.Name.ToLowerInvariant(), locImages.GetValueOrDefault(BuildKey(row.BuildingName, row.FloorName)))))
            .Select(r => r.RowNumber)
            .ToList();

        // This runs after WhenAll, so context1 no longer has a query in flight.
        var existingBssIds = await context1.ExecuteQueryAsync<BssIdDataModel, List<BssIdDataModel>>(q =>
            q.Where(ap => uniqueBssIds.Contains(ap.BssId)).ToListAsync(cancellation));
        // Stored BSSIDs are compared with the parsed row bytes through BssIdComparer, so the same
        // address matches whatever format or case the row was written in.
        var existingBssIdsHashSet = existingBssIds.Select(bssid =>  bssid.BssId).ToHashSet(new BssIdComparer());

        // Collects the rows whose BSSID is already stored; a row can appear in both conflict
        // lists.
        var duplicatedBssIdsRows = rows
            .Where(row => existingBssIdsHashSet.Contains(row.BssId.ConvertToBytes()))
            .Select(r => r.RowNumber)
            .ToList();

        // The check passes only when neither lookup found a conflicting row.
        if (duplicatedApNames.Count == 0 && duplicatedBssIdsRows.Count == 0)
        {
            _logger.LogDebug("Bulk Access Point uniqueness constraints verified. AccessPoint names and BssIds checked against existing records.");
            return true;
        }

        var duplicatedApNameRows = string.Join(", ", duplicatedApNames);
        var duplicatedBssIdRows = string.Join(", ", duplicatedBssIdsRows);
        context.MessageFormatter.AppendArgument("duplicatedAPNameRows", duplicatedApNames);
        context.MessageFormatter.AppendArgument("duplicatedBssIdsRows", duplicatedBssIdsRows);
        _logger.LogDebug(
            "Bulk Access Point insert unsuccessful: Found name conflicts in rows [{DuplicatedApNameRows}] and {DuplicatedBssIdRows} BSSID conflicts.",
            duplicatedApNameRows, duplicatedBssIdRows);

        return false;
    }

    /// <summary>
    /// Builds the case-insensitive building and floor key used both when filling the image
    /// dictionary and when looking rows up in it.
    /// </summary>
    private static string BuildKey(string buildingName, string floorName)
        => string.Join('|', buildingName, floorName).ToLowerInvariant();
}
