using Application.Abstractions;
using Domain.Entities;
using MediatR;

namespace Application.Features.OI.Cook.Cookers.DataUsed;

/// <summary>
/// App data usage subcooker.
/// </summary>
public sealed class AppDataUsageSubCooker
{
    private readonly IGenericRepository<AppDataUsageEntity> _repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="AppDataUsageSubCooker"/> class.
    /// </summary>
    /// <param name="repository">The <see cref="AppDataUsageEntity"/> repository.</param>
    public AppDataUsageSubCooker(IGenericRepository<AppDataUsageEntity> repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Implementation for cooker API call function.
    /// </summary>
    /// <param name="context">The <see cref="CookContext"/> model.</param>
    /// <returns><see cref="IList{UnlistedAppData}"/> model.</returns>
    public async Task<IList<UnlistedAppData>> GetAggregate(CookContext context)
    {
        var raws = await _repository.GetByPeriod(context.Period);
        // Rows are grouped by app and network type, and the merge below matches on package name
        // and network type, so one entry per app and network type is produced.
        Dictionary<(string, int), List<AppDataUsageEntity>> groupped = raws
            .GroupBy(x => (x.AppId, x.NetworkType))
            .ToDictionary(x => x.Key, x => x.ToList());
        List<UnlistedAppData> response = [];
        foreach ((var (packageName, connectionType), List<AppDataUsageEntity> apps) in groupped)
        {
            foreach (AppDataUsageEntity app in apps)
            {
                // Package names are compared ignoring case, so entries differing only by case are
                // merged into one.
                var current = response.FirstOrDefault(x => string.Equals(x.PackageName, app.AppId, StringComparison.OrdinalIgnoreCase)
                    && x.ConnectionTypeId == connectionType);
                if (current is null)
                {
                    // The first row seen for an app sets StartTime and Roaming; later rows only
                    // add to the Upload and Download totals.
                    response.Add(new()
                    {
                        PackageName = app.AppId,
                        ConnectionTypeId = connectionType,
                        ForegroundSeconds = 0,
                        Upload = app.Upload,
                        Download = app.Download,
                        VisitCount = 0,
                        AppDrain = 0,
                        StartTime = app.CreatedAt,
                        Roaming = app.IsRoaming,
                    });
                    continue;
                }
                current.Upload += app.Upload;
                current.Download += app.Download;
            }
        }
        return response;
    }
}
