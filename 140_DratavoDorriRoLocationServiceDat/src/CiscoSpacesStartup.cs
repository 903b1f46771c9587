using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position;

/// <summary>
/// CiscoStartup
/// </summary>
public class CiscoSpacesStartup
{
    private readonly IConfiguration _configuration;

    /// <summary>Initializes a new instance of the <see cref="CiscoSpacesStartup"/> class.</summary>
    /// <param name="configuration"></param>
    public CiscoSpacesStartup(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// Configures the services.
    /// </summary>
    /// <param name="services">The services.</param>
    public void ConfigureServices(IServiceCollection services)
    {
        // This is where the web path picks up the common Cisco services, including the Firehose
        // ones.
        services.AddCiscoCommonServices(_configuration);
        // Controllers come from this assembly and are resolved from the container, so their
        // dependencies must be registered above.
        services.AddControllers().AddApplicationPart(GetType().Assembly).AddControllersAsServices();
    }

    /// <summary>
    /// Configures the specified application.
    /// </summary>
    /// <param name="app">The application.</param>
    public void Configure(IApplicationBuilder app)
    {
        // UseRouting has to come before UseEndpoints or mapped controllers are not reached.
        app.UseHttpLogging();
        app.UseRouting();
        app.UseEndpoints(endpoints => { endpoints.MapControllers(); });
    }
}
