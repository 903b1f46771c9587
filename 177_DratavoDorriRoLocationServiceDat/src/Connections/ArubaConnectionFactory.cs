/*
 * Builds an ArubaConnection for a given data provider, passing each one the same injected settings
 * monitor, converter, HTTP client factory, logger and telemetry. Open returns a new instance that
 * has no connection yet; connecting begins only when the caller calls ReceiveNext on it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LocationService.DataAdapters.Common;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

internal class ArubaConnectionFactory : IArubaConnectionFactory
{
    private readonly IOptionsMonitor<ConnectionSettings> _settings;
    private readonly IArubaMessageConverter _converter;
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Typed for ArubaConnection because it is only passed on to the connections this factory
    /// creates.
    /// </summary>
    private readonly ILogger<ArubaConnection> _connectionLogger;
    private readonly IDataAdapterTelemetry _telemetry;

    public ArubaConnectionFactory(
        IOptionsMonitor<ConnectionSettings> settings,
        IArubaMessageConverter converter,
        IHttpClientFactory httpClientFactory,
        ILogger<ArubaConnection> connectionLogger,
        IDataAdapterTelemetry telemetry)
    {
        _settings = settings;
        _converter = converter;
        _httpClientFactory = httpClientFactory;
        _connectionLogger = connectionLogger;
        _telemetry = telemetry;
    }

    public IArubaConnection Open(DataProvider dataProvider)
    {
        return new ArubaConnection(
            dataProvider,
            _settings,
            _converter,
            _httpClientFactory,
            _connectionLogger,
            _telemetry);
    }
}
