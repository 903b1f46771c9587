/*
 * Reports the health of one data provider's public endpoint by fetching it and comparing the
 * version it returns with this assembly's version. The result is Unknown when no URL is stored and
 * Healthy for the disabled Cisco webhook sentinel. Otherwise it is Unhealthy when the body is not
 * a version or the call fails, Degraded on a version mismatch, and Healthy on a match. Every
 * exception, including a non-success status code, is turned into an Unhealthy result instead of
 * being thrown.
 */
using System.Reflection;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Common;

internal sealed class DataAdapterHealthChecker : IHealthChecker
{
    /// <summary>
    /// Stored URL value marking that a Cisco webhook has no public endpoint, compared
    /// case-insensitively below.
    /// </summary>
    private static readonly string NoPublicUrl = "NoPublicUrl";

    private IDataProviderEndpointsRepository Repository { get; }

    private IHttpClientFactory HttpClientFactory { get; }

    public string Name => DataProviderType.ToString();

    public DataProviderType DataProviderType { get; }

    public DataAdapterHealthChecker(DataProviderType dataProviderType, IDataProviderEndpointsRepository dataProviderRepository, IHttpClientFactory httpClientFactory)
    {
        DataProviderType = dataProviderType;
        Repository = dataProviderRepository;
        HttpClientFactory = httpClientFactory;
    }

    public async Task<HealthCheck> Check(CancellationToken token)
    {
        try
        {
            var url = await Repository.GetPublicUrl(DataProviderType, token);
            // A missing URL is reported as Unknown rather than Unhealthy, because the provider has
            // nothing to probe.
            if (string.IsNullOrEmpty(url))
            {
                return new HealthCheck(HealthCheckTypes.Api, Name, $"Data provider type {DataProviderType} is not supported", HealthCheckResult.Unknown);
            }

            if (DataProviderType == DataProviderType.Cisco && NoPublicUrl.Equals(url, StringComparison.OrdinalIgnoreCase))
            {
                return new HealthCheck(HealthCheckTypes.Api, Name, $"Data provider type Cisco Spaces Webhook is disabled", HealthCheckResult.Healthy);
            }

            // Disposing the client is fine here, since the factory owns and reuses the underlying
            // handler.
            using var client = HttpClientFactory.CreateClient();
            var response = await client.GetAsync(url, token);
            // A non-2xx status throws HttpRequestException, which the catch below reports as
            // Unhealthy with that exception's type name.
            response.EnsureSuccessStatusCode();

            var responseContent = await response.Content.ReadAsStringAsync(token) ?? "";
            responseContent = responseContent.Trim().Trim('\"').Trim();

            // A successful response whose body is not a version string is treated as unreachable.
            if (!Version.TryParse(responseContent, out var version))
            {
                return new HealthCheck(HealthCheckTypes.Api, Name, $"Data provider type {DataProviderType} is not reachable", HealthCheckResult.Unhealthy);
            }

            var expectedVersion = ExpectedVersion();
            // A reachable endpoint with another version, such as 1.1.0 against 1.2.0, is Degraded,
            // not Unhealthy; a three-part version is compared with the first three parts.
            if (version != expectedVersion && version.ToString() != expectedVersion.ToString(3))
            {
                return new HealthCheck(HealthCheckTypes.Api, Name, $"Data provider type {DataProviderType} version {version} is not expected {expectedVersion}", HealthCheckResult.Degraded);
            }

            return new HealthCheck(HealthCheckTypes.Api, Name, $"Data provider type {DataProviderType} is healthy", HealthCheckResult.Healthy);
        }
        catch (Exception exception)
        {
            return new HealthCheck(HealthCheckTypes.Api, Name, $"Data provider type {DataProviderType} throws {exception.GetType().Name} exception", HealthCheckResult.Unhealthy);
        }
    }

    /// <summary>
    /// Returns the version every provider is expected to report, which is the version of the executing assembly.
    /// </summary>
    private static Version ExpectedVersion()
    {
        // When the assembly has no version, 0.0 is used as the expected value.
        return Assembly.GetExecutingAssembly().GetName().Version ?? new Version();
    }
}
