/*
 * Answers a MediatR request with the Serilog default minimum level, read from the appsettings.json
 * file beside the entry assembly.
 */
using Application.Abstractions;
using MediatR;
using Newtonsoft.Json.Linq;

namespace Application.Core.PridaraBus;

public record GetLogLevelCommand : IRequest<string?>;

internal class GetLogLevelCommandHandler(IPridaraConnection pipe) : IRequestHandler<GetLogLevelCommand, string?>
{
    private readonly IPridaraConnection _pipe = pipe;

    public async Task<string?> Handle(GetLogLevelCommand request, CancellationToken token)
    {
        var assembly = System.Reflection.Assembly.GetEntryAssembly();

        // With no entry assembly, no file is read and Information is returned.
        if (assembly is null) return "Information";
        // Adding ".." after the assembly's file path resolves to its folder, so the file is found
        // next to the assembly.
        var appSettings = Path.GetFullPath(Path.Combine(assembly.Location, "..", "appsettings.json"));

        // ReadWrite sharing allows the read while another handle has the file open for writing.
        await using FileStream fs = new(appSettings, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using StreamReader reader = new(fs);
        var jsonObject = JObject.Parse(await reader.ReadToEndAsync(token));
        // Yields null if the Serilog.MinimumLevel.Default path is absent.
        return jsonObject.SelectToken("Serilog.MinimumLevel.Default")?.Value<string>();
    }
}
