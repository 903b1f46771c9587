/*
 * Two shared durations: a two-hour default and a three-day maximum.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

public static class LiveViewWindowSize
{
    public static readonly TimeSpan Default = TimeSpan.FromHours(2);
    public static readonly TimeSpan Maximum = TimeSpan.FromDays(3);
}
