/*
 * Wraps HTTP responses from the Extreme API for client classes that derive from this base. JSON
 * options are built lazily, and the request-preparation hooks do nothing. ProcessResponseAsync
 * logs the status and any rate-limit headers. It then turns a non-success response into an
 * ExtremeBusinessLogicException, using the parsed XiqError message or, for an unparseable body,
 * the status code and reason phrase.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Exceptions;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

#pragma warning disable 8618
#pragma warning disable 1591

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;

[ExcludeFromCodeCoverage(Justification = "Base class for auto-generated client code.")]
public class ExtremeApiClientBase
{
    /// <summary>
    /// Lazy defers building the options until JsonSerializerSettings is first read, then reuses
    /// that one instance for every later call.
    /// </summary>
    private readonly Lazy<JsonSerializerOptions> _settings;
    private readonly ILogger _logger;

    protected JsonSerializerOptions JsonSerializerSettings { get { return _settings.Value; } }

    /// <summary>
    /// Falls back to NullLogger, so every log call in this class is discarded.
    /// </summary>
    protected ExtremeApiClientBase() : this(NullLogger.Instance)
    {

    }

    protected ExtremeApiClientBase(ILogger logger)
    {
        _settings = new Lazy<JsonSerializerOptions>(CreateSerializerSettings);
        _logger = logger;

    }

    private JsonSerializerOptions CreateSerializerSettings()
    {
        JsonSerializerOptions settings = new JsonSerializerOptions();
        UpdateJsonSerializerSettings(settings);
        return settings;
    }

    protected static void UpdateJsonSerializerSettings(JsonSerializerOptions settings)
    {
        // Lets error and response properties match model names regardless of casing.
        settings.PropertyNameCaseInsensitive = true;
         settings.Converters.Add(new DateTimeOffsetConverter());
       
    }

    /// <summary>
    /// Both overloads complete at once and change neither the request nor the URL.
    /// </summary>
    protected static Task PrepareRequestAsync(HttpClient client, HttpRequestMessage request, string url, CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    protected static Task PrepareRequestAsync(HttpClient client, HttpRequestMessage request, StringBuilder urlBuilder, CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }


    protected async Task ProcessResponseAsync(HttpClient client, HttpResponseMessage response, CancellationToken cancellationToken)
    {
        await CheckForError(response, cancellationToken);

    }

    /// <summary>
    /// Logs first so the status and rate-limit values are recorded even for successful responses.
    /// </summary>
    private async Task CheckForError(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        _logger.LogDebug("Extreme API response status: {StatusCode}, for {RequestUrl}", (int)response.StatusCode, response.RequestMessage?.RequestUri);

        // Extreme RateLimit
        if (response.Headers.TryGetValues("RateLimit-Remaining", out var remaining))
            _logger.LogTrace("Extreme RateLimit-Remaining: {Remaining}", remaining.FirstOrDefault());
        if (response.Headers.TryGetValues("RateLimit-Reset", out var reset))
            _logger.LogTrace("Extreme RateLimit-Reset: (seconds) {Reset}", reset.FirstOrDefault());

        // Null here means a success status, so nothing is thrown.
        var content = await GetErrorContent(response, cancellationToken);
        if (content == null)
            return;
        var jsonContent = await response.Content.ReadAsStringAsync(cancellationToken);
        _logger.LogWarning("Extreme API error response. Body: {Body}", jsonContent);
        // The exception message comes from the API's Error_message, and the inner exception is a
        // new empty Exception.
        throw ExtremeBusinessLogicException.UnknownExtremeException(content.Error_message, new Exception());
    }

    private async Task<XiqError?> GetErrorContent(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        // Success returns before the body is read.
        if (response.IsSuccessStatusCode) return null;
        var jsonContent = await response.Content.ReadAsStringAsync(cancellationToken);
        // A non-JSON error body is reported as a business exception carrying the HTTP status.
        try
        {
            return JsonSerializer.Deserialize<XiqError>(jsonContent, JsonSerializerSettings);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning("Extreme API error response. Body: {Body}", jsonContent);
            // For example, a 502 with an HTML body yields "Unable to connect to Extreme: Extreme
            // API returned status 502 (Bad Gateway)".
            throw ExtremeBusinessLogicException.UnknownExtremeException($"Extreme API returned status {(int)response.StatusCode} ({response.ReasonPhrase})", ex);
        }
    }
}
