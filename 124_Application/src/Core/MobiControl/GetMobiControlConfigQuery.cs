/*
 * Loads the device configuration by reading the ini-style file at the StartupArgs Pdb path into a
 * flat dictionary and binding that dictionary to MobiControlConfig. ParsePdbIni turns each
 * key=value line into a "Section.key" entry. Handle serializes the dictionary to JSON and
 * deserializes it, so the dotted JsonPropertyName attributes pick the values out. Keys with no
 * matching property are ignored.
 */
using System.Text.Json;
using Application.Core.Options.ServerConfigs;
using MediatR;
using Microsoft.Extensions.Options;

namespace Application.Core.MobiControl;

public record GetMobiControlConfigQuery : IRequest<MobiControlConfig>
{
    public sealed class Handler(IOptions<StartupArgs> options) : IRequestHandler<GetMobiControlConfigQuery, MobiControlConfig>
    {
        private readonly IOptions<StartupArgs> _options = options;

        /// <summary>
        /// Lets numeric strings such as "8080" bind to the int port and flag properties, since
        /// every dictionary value is a string.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOps = new()
        {
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
        };

        public async Task<MobiControlConfig> Handle(GetMobiControlConfigQuery request, CancellationToken token)
        {
            var dict = await ParsePdbIni();

            var json = JsonSerializer.Serialize(dict);
            return JsonSerializer.Deserialize<MobiControlConfig>(json, JsonOps) ?? throw new Exception("Unable to retrieve MC config");
        }
        
        private async Task<Dictionary<string, string>> ParsePdbIni()
        {
            var lines = await File.ReadAllLinesAsync(_options.Value.Pdb);
            
            var result = new Dictionary<string, string>();

            var currentSection = "";

            foreach (var line in lines)
            {
                if (line.StartsWith('['))
                {
                    // Takes the text between the first and last characters, so "[DorriRo]" becomes
                    // "DorriRo"; a line that is only "[" throws.
                    currentSection = line[1..^1];
                    continue;
                }

                // Splits at the first '=' only, so "a=b=c" yields key a and value "b=c"; lines
                // without '=', blank ones included, are skipped, and neither side is trimmed.
                var parts = line.Split('=', 2);
                if (parts.Length < 2) continue;

                // Lines before any section header get keys starting with a dot, such as ".Name".
                var key = $"{currentSection}.{parts[0]}";
                var value = parts[1];

                //booleans are turned into ints so they bind to the int properties
                if (value == "true") value = "1";
                else if (value == "false") value = "0";
                
                // Add throws if the same key appears twice within one section.
                result.Add(key, value);
            }

            return result;
        }

    }
}
