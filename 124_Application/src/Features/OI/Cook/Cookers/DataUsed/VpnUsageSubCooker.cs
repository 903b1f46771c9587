/*
 * Totals, per connection type, how long the VPN was active in the period. It walks the status rows
 * in order and treats each row as lasting until the next one. The row that GetBefore returns for
 * the period start seeds the walk, and its interval is clipped to the period start.
 */
using Application.Abstractions;
using Domain.Entities;
using MediatR;

namespace Application.Features.OI.Cook.Cookers.DataUsed;

/// <summary>
/// Vpn usage subcooker.
/// </summary>
public sealed class VpnUsageSubCooker
{
    private readonly IGenericRepository<VpnStatusEntity> _repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="VpnUsageSubCooker"/> class.
    /// </summary>
    /// <param name="repository">The <see cref="VpnStatusEntity"/> model.</param>
    public VpnUsageSubCooker(IGenericRepository<VpnStatusEntity> repository)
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
        Dictionary<int, UnlistedAppData> selector = [];
        List<VpnStatusEntity> vpnRaws = await _repository.GetByPeriod(context.Period);
        VpnStatusEntity? before = await _repository.GetBefore(context.Period.StartTime);

        foreach (VpnStatusEntity endVpn in vpnRaws)
        {
            // With no earlier row, or one whose ConnectType is -1, nothing is credited and the
            // current row just becomes the interval start.
            if (before is null || before.ConnectType == -1)
            {
                before = endVpn;
                continue;
            }

            // Example: an active row on type 1 at 09:58, a period start of 10:00 and the next row
            // at 10:05 give 300 seconds for type 1.
            var intervalStart = before.CreatedAt < context.Period.StartTime ? context.Period.StartTime : before.CreatedAt;
            if (selector.TryGetValue(before.ConnectType, out var value))
            {
                if (before.IsVpnActive)
                    value.ForegroundSeconds += (int)(endVpn.CreatedAt - intervalStart).TotalSeconds;
            }
            else
            {
                // A type is added even when it is inactive, with 0 seconds, so every type that
                // starts an interval appears in the output.
                selector[before.ConnectType] = new()
                {
                    PackageName = "vpn",
                    ConnectionTypeId = before.ConnectType,
                    ForegroundSeconds = before.IsVpnActive ? (int)(endVpn.CreatedAt - intervalStart).TotalSeconds : 0,
                    Upload = 0,
                    Download = 0,
                    VisitCount = 0,
                    AppDrain = 0,
                    StartTime = context.Period.StartTime,
                    Roaming = false,
                };
            }
            // Time is credited only between consecutive rows, so no interval extends past the last
            // row's time.
            before = endVpn;
        }

        var response = new List<UnlistedAppData>(selector.Values.Count);
        response.AddRange(selector.Values);
        return response;
    }
}
