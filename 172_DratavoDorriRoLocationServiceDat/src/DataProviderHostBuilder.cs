/*
 * Builds a secondary web host for the data provider and checks whether its config file declares an
 * HTTP(S) endpoint. IsHostConfigured reads the JSON file and returns true only when
 * Kestrel:Endpoints:HttpsInlineCertStore:Url parses as an absolute http or https URI. Create
 * assembles a default host whose configuration comes from AddConfigFiles and whose services
 * include instances taken from the main host's provider through AddMainHostServices, so both hosts
 * use the same objects. The main provider must already be built and able to resolve every service
 * AddMainHostServices requests.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json;

using EasyCaching.Core;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpLogging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;
using Dratavo.DorriRo.LocationService.Database.Access.Core;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;

public static class DataProviderHostBuilder
{
    public static bool IsHostConfigured(string configFileName)
    {
        // A relative name is resolved against the executing assembly's directory, not the working
        // directory, matching the base path Create sets; "app.json" becomes
        // "<assemblyDir>/app.json".
        string configPath = Path.IsPathRooted(configFileName)
            ? configFileName
            : Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, configFileName);

        // Missing files and directories surface as IOException subclasses and malformed JSON as
        // JsonException; other exceptions, such as UnauthorizedAccessException, propagate to the
        // caller.
        try
        {
            string content = File.ReadAllText(configPath);
            using JsonDocument doc = JsonDocument.Parse(content);
            // If any property in this chain is missing, or Url is not a string, the method falls
            // through to the final return false.
            if (doc.RootElement.TryGetProperty("Kestrel", out JsonElement kestrel)
                && kestrel.TryGetProperty("Endpoints", out JsonElement endpoints)
                && endpoints.TryGetProperty("HttpsInlineCertStore", out JsonElement cert)
                && cert.TryGetProperty("Url", out JsonElement url)
                && url.ValueKind == JsonValueKind.String)
            {
                string? urlValue = url.GetString();

                // Values like "https://*:7777" are not directly parseable by Uri — substitute a placeholder
                string? normalized = urlValue?.Replace("*", "fill");
                return Uri.TryCreate(normalized, UriKind.RelativeOrAbsolute, out Uri? uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
            }
        }
        catch (IOException)
        {
            return false;
        }
        catch (JsonException)
        {
            return false;
        }
        catch (InvalidOperationException)
        {
            return false;
        }

        return false;
    }

    [ExcludeFromCodeCoverage(Justification = "Program startup code, hard to test")]
    public static IHostBuilder Create<TStartUp>(string[] args, IServiceProvider mainHostServiceProvider, string configFileName)
        where TStartUp : class
    {
        // Returns an unbuilt builder. The configuration base path is the assembly directory, so
        // configFileName resolves to the same file IsHostConfigured checked.
        return Host.CreateDefaultBuilder(args)
            .ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder.ConfigureAppConfiguration((hostContext, builder) => builder
                        .SetBasePath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!)
                        .AddConfigFiles(hostContext.HostingEnvironment, configFileName)
                    )
                    .UseStartup<TStartUp>();
                webBuilder.ConfigureServices(services =>
                    {
                        services.AddMainHostServices(mainHostServiceProvider);
                        // Only request-side fields and duration are logged, with no response
                        // fields. JSON bodies are logged as text, and CombineLogs merges each
                        // request's fields into one log entry.
                        services.AddHttpLogging(logging =>
                        {
                            logging.MediaTypeOptions.AddText("application/json");
                            logging.LoggingFields = HttpLoggingFields.RequestPath | HttpLoggingFields.RequestProtocol | HttpLoggingFields.RequestMethod | HttpLoggingFields.RequestScheme |
                                                   HttpLoggingFields.RequestHeaders | HttpLoggingFields.RequestBody | HttpLoggingFields.Duration;
                            logging.CombineLogs = true;
                        });
                    });
            });
    }

    /// <summary>
    /// Later sources override earlier ones. The adapter has the lowest priority, then the required
    /// base file, then the optional environment file, then the source AddDatabase registers. For
    /// "provider.json" in Development, the files are "provider.json" and
    /// "provider.Development.json", and the database name is "provider". Both files reload on
    /// change.
    /// </summary>
    public static void AddConfigFiles(this IConfigurationBuilder builder, IHostEnvironment environment, string configFileName)
    {
        builder.Add(new DorriRoConfigAdapter())
            .AddJsonFile(configFileName, false, true)
            .AddJsonFile($"{Path.GetFileNameWithoutExtension(configFileName)}.{environment.EnvironmentName}{Path.GetExtension(configFileName)}", true, true);
        string name = Path.GetFileNameWithoutExtension(configFileName);
        builder.AddDatabase(name);
    }

    /// <summary>
    /// Each service is resolved once, here, and registered as a fixed singleton instance. This host
    /// therefore shares the main host's objects and, as the container did not create them, does not
    /// dispose them. A missing registration in the main provider throws during service
    /// configuration.
    /// </summary>
    public static void AddMainHostServices(this IServiceCollection services, IServiceProvider mainHostServiceProvider)
    {
        services.AddSingleton(mainHostServiceProvider.GetRequiredService<IEventPublisher<DeviceArrivedEvent>>());
        services.AddSingleton(mainHostServiceProvider.GetRequiredService<IEventPublisher<DeviceProcessedEvent>>());
        services.AddSingleton(mainHostServiceProvider.GetRequiredService<IDevicePositionCache>());
        services.AddSingleton(mainHostServiceProvider.GetRequiredService<IEasyCachingProviderFactory>());
        services.AddSingleton(mainHostServiceProvider.GetRequiredService<ILocationServiceClient>());
        services.AddSingleton(mainHostServiceProvider.GetRequiredService<IDeviceDetailsCache>());
    }
}
