/*
 * Extends Serilog setup: it reads the logger settings from the host configuration, then sets how
 * NetTopologySuite points are shown when they are logged with destructuring.
 */
using Microsoft.Extensions.Hosting;
using NetTopologySuite.Geometries;
using Serilog;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Logger
{
    public static class LoggerExtensions
    {
        public static void ConfigureLocationLogs(this LoggerConfiguration loggerConfiguration, HostBuilderContext hostingContext)
        {
            ArgumentNullException.ThrowIfNull(loggerConfiguration);
            ArgumentNullException.ThrowIfNull(hostingContext);

            loggerConfiguration.ReadFrom.Configuration(hostingContext.Configuration);
            loggerConfiguration.Destructure.ByTransforming<Point>(
                point =>
                {
                    // A non-empty point is logged only as its X and Y. An empty point becomes an
                    // object holding X as an empty string and no Y.
                    object destructured = !point.IsEmpty ? new { point.X, point.Y } : new { X = "" };
                    return destructured;
                });
        }
    }
}
