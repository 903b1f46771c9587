/*
 * HealthCheck is an immutable record of one check's type, name, message and result.
 * HealthCheckTypes holds two shared type strings as static readonly fields rather than constants.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;

[SuppressMessage("Meziantou.Analyzer", "MA0048:File name must match type name", Justification = "A collection of commonly used health checks were combined here")]
public sealed record HealthCheck(string Type, string Name, string Message, HealthCheckResult Result);

[SuppressMessage("Meziantou.Analyzer", "MA0049:Type name should not match containing namespace", Justification = "ConstantClass is named that way")]
public static class HealthCheckTypes
{
    public static readonly string Api      = "api";
    public static readonly string Database = "database";
}
