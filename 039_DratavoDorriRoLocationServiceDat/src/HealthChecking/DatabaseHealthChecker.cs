/*
 * Base health check that runs the subclass's SqlToTest and maps the outcome to a HealthCheck.
 * ToleratedDelay is used as the command timeout and is five seconds unless overridden. At least
 * one returned row gives Ok and an empty result gives Failure. Any exception gives Critical, and
 * cancellation is reported as exceeding the delay.
 */
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;


namespace Dratavo.DorriRo.LocationService.Database.Access.HealthChecking;

public abstract class DatabaseHealthChecker(IDatabase database) : IHealthChecker
{
    public abstract string Name { get; }

    public abstract string SqlToTest { get; }

    public IDatabase Database { get; } = database;

    public virtual TimeSpan ToleratedDelay => TimeSpan.FromSeconds(5);


    public async Task<HealthCheck> Check(CancellationToken token)
    {
        // The command is created before the try, so an exception from CreateCommand reaches the
        // caller rather than becoming a Critical result.
        var command = Database.CreateCommand(SqlToTest);

        try
        {
            command.Timeout = ToleratedDelay;
            var isOk = await command.ExecuteReaderAsync(reader => reader.Read(), token);
            return isOk
                ? new HealthCheck(HealthCheckTypes.Database, Name, "Database is available", HealthCheckResult.Ok)
                : new HealthCheck(HealthCheckTypes.Database, Name, "Database is available, configuration query returned an empty cursor", HealthCheckResult.Failure);
        }
        catch (Exception e)
        {
            return e is TaskCanceledException or OperationCanceledException
                ? new HealthCheck(HealthCheckTypes.Database, Name, $"Too long query execution (more than {ToleratedDelay}), health check failed", HealthCheckResult.Critical)
                : new HealthCheck(HealthCheckTypes.Database, Name, "Failed with message " + e.Message, HealthCheckResult.Critical);
        }
    }
}
