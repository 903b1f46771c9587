namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// LocationServiceClientId signals that the client ID is being sent in HTTP header with a defined format.  It's made
/// up of the unique identifier of the client and the hosting server type and/or hosting server ID.
/// </summary>
/// <param name="UniqueId">A server/service's unique identity in a network segment.</param>
/// <param name="HostingServerType">Hosting the client server type, use Unknown or null if the client is not hosted on a server.</param>
/// <param name="HostingServerId">Hosting the client server ID, use null if the client is not hosted on a server.</param>
public partial record LocationServiceClientId(Guid UniqueId, ServerType HostingServerType = ServerType.Unknown, int? HostingServerId = null)
#pragma warning restore SA1313 // Parameter names should begin with lower-case letter
{
    /// <summary>
    /// Parser of the to-string synthesized record pattern to parse a string into a strong type.
    /// </summary>
    [GeneratedRegex(@"^LocationServiceClientId { UniqueId = ([a-f0-9-]+), HostingServerType = (\w+), HostingServerId = (\d*) }$", RegexOptions.None, 5000)]
    private static partial Regex Parser();

    /// <summary>
    /// Parses the text that the record's generated ToString produces, e.g. "LocationServiceClientId
    /// { UniqueId = …, HostingServerType = Unknown, HostingServerId =  }".
    /// </summary>
    public static bool TryParse(string? clientString, [NotNullWhen(true)] out LocationServiceClientId? clientId)
    {
        clientId = null;
        if (clientString == null)
        {
            return false;
        }

        // The regex has a 5000 ms timeout, so very slow input throws instead of hanging.
        var match = Parser().Match(clientString);
        if (match.Success &&
            Guid.TryParse(match.Groups[1].Value, out var uniqueId) &&
            Enum.TryParse<ServerType>(match.Groups[2].Value, out var type))
        {
            // An empty id group fails int parsing and gives a null HostingServerId. A value too
            // large for int also becomes null rather than failing.
            var idIsValid = int.TryParse(match.Groups[3].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id);
            clientId = new LocationServiceClientId(uniqueId, type, idIsValid ? id : null);
        }

        // Fails on null input, no match, a bad GUID or an unknown server type.
        return clientId is not null;
    }
}
