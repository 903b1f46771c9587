// Stand-in for the maker's licence server, run as a server: serves RefusingLicenseService on the routes of the
// IDratavoLicenseService client, below the path of the "dratavoLicense" entry of the console host's "services"
// section. Start: dotnet run --project stubs/DratavoLicenseServer -- --urls http://127.0.0.1:5140
using DratavoLicenseServer;
using Microsoft.AspNetCore.Builder;

var app = WebApplication.CreateBuilder(args).Build();
var server = new RefusingLicenseService();
app.UsePathBase("/license");
app.MapPost("/activate", (string serialKey, string installationId) => server.ActivateLicense(serialKey, installationId));
app.MapGet("/{installationId}", (string installationId) => server.GetLicense(installationId));
app.Run();
