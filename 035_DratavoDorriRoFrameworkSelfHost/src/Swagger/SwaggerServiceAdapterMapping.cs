/*
 * Holds the settings for one route mapping from a source path to a destination path, and lists the
 * names of the brace-delimited placeholders in the destination path.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dratavo.DorriRo.Framework.SelfHost.Swagger
{
    public class SwaggerServiceAdapterMapping
    {
        public string Name { get; set; }

        public string SourcePath { get; set; }

        public string DestinationPath { get; set; }

        public bool MapSubRoutes { get; set; }

        public ICollection<string> HiddenDestinationParameters { get; set; }

        public System.Type DestinationResponseType { get; set; }

        public bool IsInternal { get; set; }

        public ICollection<string> GetDestinationPathParameters()
        {
            // The lazy pattern stops at the first closing brace, so "/a/{id}/b/{name}" gives two
            // matches, "{id}" and "{name}". Matching that exceeds two seconds throws a timeout
            // exception.
            var pathParameters = Regex.Matches(DestinationPath, @"{.*?}", RegexOptions.None, TimeSpan.FromSeconds(2));
            var parameterNames = new List<string>();
            foreach (var pathParameter in pathParameters)
            {
                // Trim strips braces only from the ends, so "{id}" becomes "id".
                var pathParameterName = pathParameter.ToString().Trim('{', '}');
                parameterNames.Add(pathParameterName);
            }
            return parameterNames;
        }
    }
}
